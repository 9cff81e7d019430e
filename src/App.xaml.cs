using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Resources;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ArianKulp;

namespace GalleryDownloader
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        /// <summary>
        /// Shared by MainPage and ContentPage; each page reads it from the App instance, so it must
        /// exist before either page loads.
        /// </summary>
        public GalleryContent PageContent { get; set; }
        public AppSettings Settings { get; set; }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // A fresh launch starts with an empty gallery; only settings are persisted across
            // runs.
            PageContent = new GalleryContent();
            LoadSettings();
        }

        private void LoadSettings()
        {
            // Loaded from isolated storage; AppVersion is not a data member, so it is rebuilt
            // below on every load.
            Settings = DataContractHelper.LoadContract<AppSettings>("settings.dat", false);
            Settings.AppVersion = Assembly.GetExecutingAssembly().FullName.Split(',').Select(s => s.Trim()).Where(s => s.StartsWith("Version")).FirstOrDefault() ?? "unknown";
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // When the instance was preserved in memory, the gallery and settings are still live
            // and reloading would discard them; only a tombstoned process needs them rebuilt.
            if (!e.IsApplicationInstancePreserved)
            {
                PageContent = new GalleryContent();
                LoadSettings();
            }
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // Saved on every deactivation because the process may be terminated without Closing
            // ever running.
            DataContractHelper.SaveContract("settings.dat", Settings, false);
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            // Ensure that required state is persisted here.
            DataContractHelper.SaveContract("settings.dat", Settings, false);
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        #region Error handling

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
            else
            {
                // The crash text is stored rather than sent now, because the app is going down;
                // CheckCrashData offers to mail it on the next start. The version comes first so
                // the report identifies the build.
                IsolatedStorageSettings.ApplicationSettings.TrySetValue("StackTrace", (Settings.AppVersion + "\n" + e.ExceptionObject.Message + "\n" + e.ExceptionObject.StackTrace));
                // Save is explicit so the value reaches storage before the process ends.
                IsolatedStorageSettings.ApplicationSettings.Save();
                MessageBox.Show("Sorry, something fatal happened.  Please restart to send an error report so I can fix it!");
            }
        }

        /// <summary>
        /// Called from MainPage_Loaded, so it runs whenever the main page loads, after Settings has
        /// been loaded.
        /// </summary>
        public void CheckCrashData()
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("StackTrace"))
            {
                string data = IsolatedStorageSettings.ApplicationSettings["StackTrace"].ToString();
                // The XNA message box is used because it returns MessageBoxResult with a custom
                // caption.
                if (XnaMessageBox.Show("It looks like I crashed last time.  Let me fix it before you give me a low rating!\nSend error report?", "Don't Panic!") == MessageBoxResult.Yes)
                {
                    Microsoft.Phone.Tasks.EmailComposeTask email = new Microsoft.Phone.Tasks.EmailComposeTask();
                    email.To = "support@appdev.example";
                    email.Subject = "Gallery Downloader (" + Settings.AppVersion + "): Error report";
                    email.Body = string.Format("\n\n\nA fatal exception occurred with Gallery Downloader.  Here are the details:\n{0}", data);
                    email.Show();
                }
                // The stored trace is deleted whether or not the user chose to send it, so the
                // prompt appears only once per crash.
                IsolatedStorageSettings.ApplicationSettings.TryDeleteValue("StackTrace");
                IsolatedStorageSettings.ApplicationSettings.Save();
            }
        }

        #endregion

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
