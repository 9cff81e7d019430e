/*
 * Hosts a web browser with an address box. The content button saves the current page's HTML as a
 * string, collects image URLs from it with two regular expressions into the shared GalleryContent,
 * then opens ContentPage. _navigating blocks repeated taps from starting a second navigation;
 * Loaded and OnNavigatedTo clear it on return. The last URL, history and address text go into page
 * State when leaving and are read back on arrival.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.GamerServices;

namespace GalleryDownloader
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Static, so the automatic navigation to the address box's text happens once per process,
        /// not once per page instance.
        /// </summary>
        private static bool FirstLoad = true;
        private bool _navigating = false;
        private GalleryContent pc;
        private History<string> history = new History<string>();
        private Uri _lastUrl;

       
        public MainPage()
        {
            InitializeComponent();
            web.LoadCompleted += web_LoadCompleted;
            web.Navigating += (sender2, e2) => WebProgressBar.IsIndeterminate = true;
            web.Navigated += (sender2, e2) => WebProgressBar.IsIndeterminate = false;
            Loaded += MainPage_Loaded;
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            (Application.Current as App).CheckCrashData();
            pc = (Application.Current as App).PageContent;
            DataContext = pc;
            _navigating = false;
            if (FirstLoad)
            {
                GoToLink();
                FirstLoad = false;
            }
        }

        void web_LoadCompleted(object sender, NavigationEventArgs e)
        {
            WebUrl.Text = e.Uri.ToString();
        }

        private void GrabLinks()
        {
            try
            {
                // Cleared first so the lists reflect only the page being scanned now.
                pc.Clear();
                pc.Url = web.Source;
                string content = web.SaveToString();
                MatchCollection matches = Regex.Matches(content, @"https?\://[a-zA-Z0-9\.\-]+(/[a-zA-Z0-9\?\&\=;\+!'\(\)\*\-\._~%]*)*");
                foreach (Match m in matches)
                {
                    // Linear scan per match to skip URLs already collected.
                    if (pc.Images.Count(di => di.Url == m.Value) == 0)
                    {
                        pc.Images.Add(new DownloadItem { Url = m.Value });
                    }
                }

                // also look at all images instead of just links since the previous method can miss some
                matches = Regex.Matches(content, @"<img+[^>]+src=[""'](?<Url>[^""']*)(?=[""'])", RegexOptions.IgnoreCase);
                foreach (Match m in matches)
                {
                    try
                    {
                        // The Uri constructor throws on unusable values; the inner catch skips
                        // just that tag and continues with the rest.
                        string url = new Uri(pc.Url, m.Groups["Url"].Captures[0].Value).ToString();
                        if (pc.Images.Where(i => i.Url == url).Count() == 0)
                        {
                            pc.Images.Add(new DownloadItem { Url = url });
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Synchronized locks on this page instance for the duration of each handler marked with
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void BackClicked(object sender, EventArgs e)
        {
            try
            {
                // Runs script in the page so the browser's own history goes back one step.
                web.InvokeScript("eval", "history.go(-1);");
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SettingsClicked(object sender, EventArgs e)
        {
            if (_navigating) return;
            _navigating = true;
            try
            {
                NavigationService.Navigate(new Uri("/AboutSettingsPage.xaml?page=settings", UriKind.Relative));
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void ContentClicked(object sender, EventArgs e)
        {
            if (_navigating || ScanPopup.IsOpen) return;
            // Queued as two separate callbacks so the popup is open before the scan runs in the
            // later one.
            Dispatcher.BeginInvoke(() => ScanPopup.IsOpen = true);
            Dispatcher.BeginInvoke(() =>
            {
                GrabLinks();
                if (pc.Images.Count == 0)
                {
                    MessageBox.Show("Sorry, I was unable to find any images that I could download from this page.");
                    ScanPopup.IsOpen = false;
                    return;
                }
                ScanPopup.IsOpen = false;
                // Checked again because a navigation may have begun before this callback ran.
                if (_navigating) return;
                _navigating = true;
                try
                {
                    NavigationService.Navigate(new Uri("/ContentPage.xaml", UriKind.Relative));
                }
                catch { }
            });
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void GoClicked(object sender, RoutedEventArgs e)
        {
            GoToLink();
        }

        private void GoToLink()
        {
            try
            {
                string url = WebUrl.Text;
                if (string.IsNullOrEmpty(url))
                {
                    return;
                }
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                {
                    url = "http://" + url;
                }
                // An invalid address makes the Uri constructor throw, and the catch below shows a
                // message.
                web.Navigate(new Uri(url, UriKind.Absolute));
            }
            catch
            {
                MessageBox.Show("Oops!  Check the URL.  Something doesn't look right...");
            }
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // Kept in page State so the values can be read back in OnNavigatedTo when the page
            // returns.
            this.State["url"] = _lastUrl;
            this.State["history"] = history;
            this.State["WebUrl.Text"] = WebUrl.Text;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (!Guide.IsTrialMode)
            {
                Ad.Visibility = Visibility.Collapsed;
            }
            // The "url" key stands in for all three keys, since OnNavigatingFrom always writes
            // them together.
            if (this.State.ContainsKey("url"))
            {
                _lastUrl = (Uri)this.State["url"];
                history = (History<string>)State["history"];
                WebUrl.Text = (string)State["WebUrl.Text"];
            }
            // Cleared on every arrival so the buttons work again after returning from another
            // page.
            _navigating = false;
        }
    }
}
