/*
 * Holds the minimum image width and height, each starting at 48 pixels, which ContentPage uses to
 * drop thumbnails that are too small. Every property setter raises PropertyChanged so bound
 * controls update. The two size limits are data-contract members and get serialized; AppVersion is
 * left out of the contract.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace GalleryDownloader
{
    [DataContract]
    public class AppSettings : INotifyPropertyChanged
    {
        private int _minImageWidth;
        private int _minImageHeight;
        private string _appVersion;

        public AppSettings()
        {
            MinImageHeight = 48;
            MinImageWidth = 48;
        }

        [DataMember]
        public int MinImageWidth
        {
            get { return _minImageWidth; }
            set
            {
                _minImageWidth = value;
                RaisePropertyChanged("MinImageWidth");
            }
        }

        [DataMember]
        public int MinImageHeight
        {
            get { return _minImageHeight; }
            set
            {
                _minImageHeight = value;
                RaisePropertyChanged("MinImageHeight");
            }
        }

        /// <summary>
        /// Excluded from serialization because App fills it in from the executing assembly's name
        /// after every load of the settings.
        /// </summary>
        [IgnoreDataMember]
        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                _appVersion = value;
                RaisePropertyChanged("AppVersion");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Copying the delegate into a local means a handler removed between the null check and
            // the call cannot make the call fail.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
