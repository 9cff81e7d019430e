/*
 * Drives the gallery app end to end: each test makes a fresh PhoneRun, feeds the app a script of
 * commands such as tap, type, screen and back as standard input, and checks the text screens it
 * prints. Pages are loaded through Open, which puts HTML on the local site and returns the
 * commands that load it, and test images come from Png. When a test calls Run more than once on
 * one phone, the runs share its data folder, so later runs see what earlier ones stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace GalleryDownloader.Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, each through the start program on its own phone.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// On a fresh data folder the address box is empty and both minimum image sizes show their
        /// default of 48. Closing the input after the script ends the program with exit code 0.
        /// </summary>
        [Fact]
        public void J1_StartShowsMainPageAndFirstRunSettings()
        {
            using (var phone = new PhoneRun())
            {
                var (output, code) = phone.Run("screen\ntap settings\nscreen\n");

                Assert.Equal(0, code);
                Assert.Contains("WebUrl: []\n(go)\nWebProgressBar: idle\nweb: browser \nAd: [ad]\napp bar: back | images | settings\n", output);
                Assert.Contains("MinImageWidth: [48]\nminimum image height\nMinImageHeight: [48]", output);
            }
        }

        [Fact]
        public void J2_OpenWebPageWithOrWithoutHttp()
        {
            using (var phone = new PhoneRun())
            {
                var (output, _) = phone.Run(phone.Open("a.html", "<p>a</p>").Replace("http://", "") + "screen\n"
                    + "type WebUrl not a url\ntap go\ntype WebUrl\ntap go\n");

                Assert.Contains("WebUrl: [" + phone.Site + "a.html]\n(go)\nWebProgressBar: idle\nweb: browser " + phone.Site + "a.html\n", output);
                Assert.Equal("message: Oops!  Check the URL.  Something doesn't look right...", Regex.Match(output, "message: .*").Value);
                Assert.Single(Regex.Matches(output, "message:"));
            }
        }

        [Fact]
        public void J3_BackShowsPreviousPage()
        {
            using (var phone = new PhoneRun())
            {
                // Two pages are loaded in turn, and after tap back both the address box and the
                // browser must show the first page again.
                var (output, _) = phone.Run(phone.Open("a.html", "<p>a</p>") + phone.Open("b.html", "<p>b</p>") + "tap back\nscreen\n");

                Assert.Contains("WebUrl: [" + phone.Site + "a.html]\n(go)\nWebProgressBar: idle\nweb: browser " + phone.Site + "a.html\n", output);
            }
        }

        [Fact]
        public void J4_ScanListsEachImageOnceAndScansAgainAfterBack()
        {
            using (var phone = new PhoneRun())
            {
                // Both images have identical 60x60 bytes, and x.png is referenced twice on the
                // second page. The expected list has x.png then y.png once each, so repeats are
                // dropped and the first appearance sets the order.
                phone.Files["x.png"] = phone.Files["y.png"] = PhoneRun.Png(60, 60);
                // After the first scan, back leaves the thumbnails and tap images scans the same
                // page again before the screen is printed.
                var (output, _) = phone.Run(phone.Open("none.html", "<p>no images</p>") + "tap images\nscreen\n"
                    + phone.Open("a.html", "<p><img src=\"x.png\"> <img alt='y' src='y.png'></p><img src=\"x.png\">") + "tap images\nback\ntap images\nscreen\n");

                Assert.Contains("message: Sorry, I was unable to find any images", output);
                // A page with no images gives only the message and never opens the scan popup.
                Assert.DoesNotContain("ScanPopup", output);
                Assert.Contains("\n[ ] " + phone.Site + "x.png\nimage 60x60\n[ ] " + phone.Site + "y.png\nimage 60x60\nSavingProgressBar", output);
            }
        }

        [Fact]
        public void J5_ThumbnailsDropFailedAndSmallImages()
        {
            using (var phone = new PhoneRun())
            {
                // With the default minimum of 48 on both sides, wide.png (60x48) and tall.png
                // (48x70) pass, and small.png fails on its height of 47. gone.png is absent from
                // Files, so the site answers 404. The two images that pass keep their page order.
                phone.Files["wide.png"] = PhoneRun.Png(60, 48);
                phone.Files["tall.png"] = PhoneRun.Png(48, 70);
                phone.Files["small.png"] = PhoneRun.Png(60, 47);
                var (output, _) = phone.Run(phone.Open("a.html", "<img src='wide.png'><img src='small.png'><img src='gone.png'><img src='tall.png'>") + "tap images\nscreen\n");

                // StartsWith holds only if the commands before screen print nothing, so the
                // thumbnail list is the first output.
                Assert.StartsWith("[ ] " + phone.Site + "wide.png\nimage 60x48\n[ ] " + phone.Site + "tall.png\nimage 48x70\nSavingProgressBar", output);
            }
        }

        [Fact]
        public void J6_SaveTickedImagesToPicturesHub()
        {
            using (var phone = new PhoneRun())
            {
                // Each chained assignment both serves the image and keeps its bytes for the
                // comparison below.
                byte[][] images = { phone.Files["a.png"] = PhoneRun.Png(50, 50), phone.Files["b.png"] = PhoneRun.Png(60, 60) };
                var (output, _) = phone.Run(phone.Open("a.html", "<img src='a.png'><img src='b.png'>")
                    + "tap images\ntap select all\ntap save\nwait Gallery saved\nscreen\nback\nscreen\ntap close\nscreen\n");
                // Saved pictures land in Phone/Pictures under the phone's data folder, with names
                // starting with GalleryDownload.
                string[] saved = Directory.GetFiles(Path.Combine(phone.Home, "Phone", "Pictures"), "GalleryDownload*");

                // Both sides are sorted Base64 strings, so file names and save order do not
                // matter, only that exactly these two images were written.
                Assert.Equal(images.Select(Convert.ToBase64String).Order(), saved.Select(f => Convert.ToBase64String(File.ReadAllBytes(f))).Order());
                Assert.Contains("b.png\nimage 60x60\nSavingProgressBar: idle\nAd: [ad]\nGallerySavedPopup: popup\nGallery saved\nPopupCloseBtn: (close)\n", output);
                // Every screen in this run comes after saving, so no box may still show a tick.
                Assert.DoesNotContain("[x]", output);
                // back closes the saved popup and leaves the thumbnail page with its own app bar.
                Assert.Contains("b.png\nimage 60x60\nSavingProgressBar: idle\nAd: [ad]\napp bar: save | select all\n", output);
                // The last screen, after tap close, must be the main page.
                Assert.EndsWith("app bar: back | images | settings\n", output);
            }
        }

        [Fact]
        public void J7_SettingsLastAndFilterThumbnails()
        {
            using (var phone = new PhoneRun())
            {
                // With the width minimum raised to 100, narrow.png (99 wide) is dropped and
                // wide.png (100x48) passes. That also shows the invalid height left the default of
                // 48 in place.
                phone.Files["narrow.png"] = PhoneRun.Png(99, 60);
                phone.Files["wide.png"] = PhoneRun.Png(100, 48);
                // The first run sets the width to 100, types abc into the height box, then swipes
                // to the help pivot. The second run is a new process on the same data folder, so
                // it shows what was stored.
                string help = phone.Run("tap settings\ntype MinImageWidth 100\ntype MinImageHeight abc\nswipe\nscreen\n").Output;
                var (output, _) = phone.Run("tap settings\nscreen\nback\n" + phone.Open("a.html", "<img src='narrow.png'><img src='wide.png'>") + "tap images\nscreen\n");

                Assert.StartsWith("pivot help\nType a web address", help);
                // The settings page opens again on the about pivot, not on help, where the first
                // run left it.
                Assert.StartsWith("pivot about\nVersion=1.0.0.0\nminimum image width\nMinImageWidth: [100]\nminimum image height\nMinImageHeight: [48]\n", output);
                Assert.EndsWith("RateHyperlinkButton: (rate this app)\n[ ] " + phone.Site + "wide.png\nimage 100x48\nSavingProgressBar: idle\nAd: [ad]\napp bar: save | select all\n", output);
            }
        }

        [Fact]
        public void J8_RateAppReturnsToSameTab()
        {
            using (var phone = new PhoneRun())
            {
                var (output, _) = phone.Run("tap settings\nswipe\ntap rate this app\nscreen\nback\nscreen\n");

                // Cutting the output at the first "Type", where the help text begins, leaves the
                // store line printed by tap and again by screen while the store is open. After
                // back comes the help pivot that was showing before.
                Assert.Equal("store: review page of this app\nstore: review page of this app\npivot help\n", output.Substring(0, output.IndexOf("Type")));
            }
        }

        [Fact]
        public void J9_CrashIsReportedOnNextStart()
        {
            using (var phone = new PhoneRun())
            {
                // The second argument is passed to the program as its start page. Opening the
                // about settings page straight away ends with exit code 1 and the crash message.
                var (crash, code) = phone.Run("", "/AboutSettingsPage.xaml");
                // The next start finds the crash, and "Yes" accepts its offer, so the report is
                // shown as a mail holding the version, the exception text and the stack.
                string report = phone.Run("Yes\n").Output;

                Assert.Equal(1, code);
                Assert.StartsWith("message: Sorry, something fatal happened.", crash);
                Assert.StartsWith("Don't Panic! It looks like I crashed last time.", report);
                Assert.Contains("mail to: support@appdev.example\nsubject: Gallery Downloader (Version=1.0.0.0): Error report\n", report);
                Assert.Contains("Version=1.0.0.0\nThe given key 'page' was not present in the dictionary.\n   at ", report);
                // A third start prints nothing, so the report is offered only once.
                Assert.Equal("", phone.Run("").Output);
            }
        }

        [Fact]
        public void J10_LeaveAndComeBackAfterTombstone()
        {
            using (var phone = new PhoneRun())
            {
                // The main page as it looks with a.html loaded.
                string main = "WebUrl: [" + phone.Site + "a.html]\n(go)\nWebProgressBar: idle\nweb: browser " + phone.Site + "a.html\n";
                // start leaves the app, printing "start screen", and screen prints it again. back
                // then returns to the app, and a second start followed by tombstone ends the run.
                string left = phone.Run(phone.Open("a.html", "<p>a</p>") + "tap settings\ntype MinImageWidth 70\nback\nstart\nscreen\nback\nscreen\nstart\ntombstone\n").Output;
                // A new run on the same folder must bring back the loaded page and the width of 70
                // typed before leaving.
                string resumed = phone.Run("screen\ntap settings\nscreen\n").Output;

                Assert.StartsWith("start screen\nstart screen\n" + main, left);
                Assert.StartsWith(main, resumed);
                Assert.Contains("MinImageWidth: [70]", resumed);
            }
        }
    }
}
