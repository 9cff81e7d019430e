using Microsoft.Phone.Controls;
using System.Windows;
using Microsoft.Phone.Tasks;

namespace GalleryDownloader
{
    /// <summary>
    /// A page in the application settings for application info.
    /// </summary>
    public partial class AboutSettingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        public AppSettings Settings { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AboutSettingsPage"/> class.
        /// </summary>
        public AboutSettingsPage()
        {
            InitializeComponent();
            Settings = (App.Current as App).Settings;
            DataContext = Settings;
        }

        /// <summary>
        /// Handles the Navigatedto event.
        /// </summary>
        /// <param name="e">The event parameters.</param>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The page must be opened with a "page" query value, since the indexer throws when the
            // key is absent.
            var page = NavigationContext.QueryString["page"];
            int tab;
            // A tab saved on the way out to an outside page takes priority over the query string,
            // so the user comes back to the tab they left. It is removed so it is only used once.
            if (State.ContainsKey("tab"))
            {
                tab = (int)State["tab"];
                State.Remove("tab");
            }
            //look for the query value
            else if (page == "about") tab = 0;
            else if (page == "help") tab = 1;
            else tab = 0;

            // Index 0 is the about tab and 1 is help. Any other query value falls back to about.
            AboutHelpPivot.SelectedIndex = tab;
        }

        /// <summary>
        /// Handles the Navigatedfrom event.
        /// </summary>
        /// <param name="e">The event parameters.</param>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            //save the state when navigating to thr browser
            if(e.Uri.ToString().Equals("app://external/"))
                State["tab"] = AboutHelpPivot.SelectedIndex;
        }

        /// <summary>
        /// Handles the Click event of the RateHyperlinkButton control.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event parameters.</param>
        private void RateHyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            var review = new MarketplaceReviewTask();
            // This leaves the app for the store, which saves the current tab on the way out.
            review.Show();
        }
    }
}
