/*
 * Shows the scanned image list and lets the user choose and download images. Thumbnails that fail
 * to load, or that are smaller than the minimum size in the settings, are removed as they open.
 * Download waits until every thumbnail has opened or failed. A pool thread then starts one
 * WebClient per checked item, 80 ms apart, and counts the requests in waiting. Each completion
 * hands the stream to PhotoUtilities.SaveToPicturesHub, decrements waiting and signals evt, and
 * the worker shows the popup once the count reaches zero.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using ArianKulp;

namespace GalleryDownloader
{
    public partial class ContentPage : PhoneApplicationPage
    {
        /// <summary>
        /// Set by each completion handler. Because it auto-resets, one wake-up can stand for
        /// several completions, so the worker re-reads waiting after each wake.
        /// </summary>
        private AutoResetEvent evt = new AutoResetEvent(false);
        private WebClient[] wc = null;
        /// <summary>
        /// opened and failed count thumbnail outcomes. waiting and downloaded count full-size
        /// requests; they are updated with Interlocked because completions run off the UI thread.
        /// </summary>
        private int waiting = 0, downloaded = 0, opened = 0, failed = 0;
        private GalleryContent pc;
        public ContentPage()
        {
            InitializeComponent();
            // Uses the same GalleryContent instance that MainPage filled, so the bindings show the
            // scanned list.
            pc = (Application.Current as App).PageContent;
            DataContext = pc;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (!Guide.IsTrialMode)
            {
                Ad.Visibility = Visibility.Collapsed;
            }
        }

        private void Image_ImageOpened(object sender, RoutedEventArgs e)
        {
            Image img = sender as Image;
            BitmapSource source = img.Source as BitmapSource;
            AppSettings settings = (Application.Current as App).Settings;

            // With the default 48 x 48 limits, a 100 x 40 image fails the height test and is taken
            // out of the list.
            if (source.PixelHeight < settings.MinImageHeight || source.PixelWidth < settings.MinImageWidth)
            {
                pc.Images.Remove((sender as FrameworkElement).DataContext as DownloadItem);
            }
            // Counted even when the image was removed, because it still finished loading.
            Interlocked.Increment(ref opened);
        }

        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            pc.Images.Remove((sender as FrameworkElement).DataContext as DownloadItem);
            Interlocked.Increment(ref failed);
        }

        private void ApplicationBarGet_Click(object sender, EventArgs e)
        {
            DownloadCheckedImages();
        }

        private void ApplicationBarSelectAll_Click(object sender, EventArgs e)
        {
            foreach (DownloadItem img in pc.Images)
            {
                img.InQueue = true;
            }
        }

        private void DownloadCheckedImages()
        {
            SavingProgressBar.IsIndeterminate = true;
            // Example: 10 items with 7 opened and 2 failed gives 10 > 9, so the user is told to
            // wait.
            if (pc.Images.Count > opened + failed)
            {
                MessageBox.Show("Please wait for thumbnails to finish downloading");
                SavingProgressBar.IsIndeterminate = false;
                return;
            }

            // Runs on the thread pool so that the WaitOne loop below never blocks the UI thread.
            System.Threading.ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
            {
                // Sized for every image, but only the first wcIdx slots are filled, one for each
                // checked item.
                wc = new WebClient[pc.Images.Count]; // may be larger than the number needed
                downloaded = 0;
                waiting = 0;
                int wcIdx = 0;
                // Iterates a snapshot, so later changes to the collection do not disturb the loop.
                foreach (var wcContent in pc.Images.Where(img => img.InQueue).ToList())
                {
                    try
                    {
                        wc[wcIdx] = new WebClient();
                        wc[wcIdx].OpenReadCompleted += wc_OpenReadCompleted;
                        // The item is passed as user state so the completion handler knows which
                        // entry the stream belongs to.
                        wc[wcIdx].OpenReadAsync(new Uri(wcContent.Url), wcContent);
                        wcIdx++;
                        // Incremented only after OpenReadAsync returns; an item whose URL makes
                        // the Uri constructor throw is skipped by the empty catch and never
                        // counted.
                        Interlocked.Increment(ref waiting);

                        Thread.Sleep(80);
                    }
                    catch { }
                }
                while (waiting > 0)
                {
                    evt.WaitOne();
                }
                // UI elements can only be touched on the dispatcher thread, so the popup and
                // progress bar are updated there.
                Dispatcher.BeginInvoke(() =>
                {
                    GallerySavedPopup.IsOpen = true;
                    SavingProgressBar.IsIndeterminate = false;
                });
            }));
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // Back first closes the saved popup and stays on the page; only a second press leaves.
            if (GallerySavedPopup.IsOpen == true)
            {
                GallerySavedPopup.IsOpen = false;
                e.Cancel = true;
            }
        }

        void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            DownloadItem dwnReq = e.UserState as DownloadItem;
            // A failed request or a missing user state skips the save but still falls through to
            // the decrement below.
            if (dwnReq != null && e.Error == null)
            {
                try
                {
                    if (PhotoUtilities.SaveToPicturesHub("GalleryDownload", e.Result))
                    {
                        Interlocked.Increment(ref downloaded);
                    }
                    // Unchecked once handled without an exception, even if the save returned
                    // false.
                    dwnReq.InQueue = false;
                }
                catch
                {
                }
            }
            // Reached on every path, so each started request lowers waiting exactly once and the
            // worker's loop can end.
            Interlocked.Decrement(ref waiting);
            evt.Set();
        }

        private void PopupCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            GallerySavedPopup.IsOpen = false;
            NavigationService.GoBack();
        }
    }
}
