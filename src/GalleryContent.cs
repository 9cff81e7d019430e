/*
 * Holds the result of one page scan: the page address, its title and three observable lists of
 * DownloadItem. MainPage empties the lists and refills Images on each scan. ContentPage binds to
 * the same instance and removes unusable entries. Clear empties the lists in place and leaves Url
 * and PageTitle as they were.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace GalleryDownloader
{
    public class GalleryContent : INotifyPropertyChanged
    {
        private Uri _url;
        private string _pageTitle;

        public GalleryContent()
        {
            // Created once here. Clear empties these same instances, so controls bound to them
            // keep receiving collection-change notifications.
            Images = new ObservableCollection<DownloadItem>();
            Videos = new ObservableCollection<DownloadItem>();
            Embedded = new ObservableCollection<DownloadItem>();
        }

        public void Clear()
        {
            Images.Clear();
            Videos.Clear();
            Embedded.Clear();
        }

        public Uri Url
        {
            get { return _url; }
            set
            {
                _url = value;
                RaisePropertyChanged("Url");
            }
        }

        public string PageTitle
        {
            get { return _pageTitle; }
            set
            {
                _pageTitle = value;
                RaisePropertyChanged("PageTitle");
            }
        }

        /// <summary>
        /// These setters raise no PropertyChanged, so bindings would not notice a replaced
        /// collection.
        /// </summary>
        public ObservableCollection<DownloadItem> Images { get; set; }
        public ObservableCollection<DownloadItem> Videos { get; set; }
        public ObservableCollection<DownloadItem> Embedded { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
