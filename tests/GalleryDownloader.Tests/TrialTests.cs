/*
 * Runs the app inside the test process and loads the main and content pages through the frame. It
 * reads the visibility of each page's Ad element before and after Guide.IsTrialMode is set to
 * false.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace GalleryDownloader.Tests
{
    /// <summary>
    /// J11 in this process, since only a test's own call may make the store answer "bought".
    /// </summary>
    public class TrialTests
    {
        [Fact]
        public void J11_AdShowsUnlessBought()
        {
            // The data folder is set before App is created, so the app starts on a fresh one.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);
            new App();

            Assert.Equal(Visibility.Visible, Ad("/MainPage.xaml"));
            Assert.Equal(Visibility.Visible, Ad("/ContentPage.xaml"));
            Guide.IsTrialMode = false;
            Assert.Equal(Visibility.Collapsed, Ad("/MainPage.xaml"));
            Assert.Equal(Visibility.Collapsed, Ad("/ContentPage.xaml"));
        }

        private static Visibility Ad(string page)
        {
            PhoneApplicationFrame.Current.Navigate(new Uri(page, UriKind.Relative));
            // The dispatcher is pumped until Pump(0) returns false, so the navigation has run
            // before the page is searched for Ad.
            while (Dispatcher.Pump(0))
            {
            }
            return ((FrameworkElement)PhoneApplicationFrame.Current.Page.FindName("Ad")).Visibility;
        }
    }
}
