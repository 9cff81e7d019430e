/*
 * Represents one found URL together with a checked flag that the page binds to, and raises change
 * notifications for both. Equality goes by URL alone: an item equals another item with the same
 * Url, or a string equal to its Url.
 */
using System.ComponentModel;
using System.Windows;

namespace GalleryDownloader
{
    public class DownloadItem : INotifyPropertyChanged
    {
        private string _url;
        private bool _inQueue;

        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                RaisePropertyChanged("Url");
            }
        }

        public bool InQueue
        {
            get { return _inQueue; }
            set
            {
                _inQueue = value;
                RaisePropertyChanged("InQueue");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override int GetHashCode()
        {
            // Hashes the Url string so that hashing agrees with Equals; a null Url throws
            // NullReferenceException here.
            return Url.GetHashCode();
        }

        public override bool Equals(object that)
        {
            if (that == null) { return false; }
            // Lets an item be matched directly against a raw URL string.
            if (that is string) { return Url == that as string; }
            return that is DownloadItem && Url == (that as DownloadItem).Url;
        }
    }
}
