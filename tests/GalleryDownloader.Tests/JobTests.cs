using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace GalleryDownloader.Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md, each through the start program on its own phone.
    /// </summary>
    public class JobTests
    {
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
                phone.Files["a.html"] = Encoding.UTF8.GetBytes("<p>a</p>");
                var (output, _) = phone.Run("type WebUrl " + phone.Site.Substring(7) + "a.html\ntap go\nscreen\n"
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
                phone.Files["a.html"] = Encoding.UTF8.GetBytes("<p>a</p>");
                phone.Files["b.html"] = Encoding.UTF8.GetBytes("<p>b</p>");
                var (output, _) = phone.Run("type WebUrl " + phone.Site + "a.html\ntap go\ntype WebUrl " + phone.Site + "b.html\ntap go\ntap back\nscreen\n");

                Assert.Contains("WebUrl: [" + phone.Site + "a.html]\n(go)\nWebProgressBar: idle\nweb: browser " + phone.Site + "a.html\n", output);
            }
        }

        [Fact]
        public void J4_ScanListsEachImageOnceAndScansAgainAfterBack()
        {
            using (var phone = new PhoneRun())
            {
                phone.Files["none.html"] = Encoding.UTF8.GetBytes("<p>no images</p>");
                phone.Files["a.html"] = Encoding.UTF8.GetBytes("<p><img src=\"x.png\"> <img alt='y' src='y.png'></p><img src=\"x.png\">");
                phone.Files["x.png"] = phone.Files["y.png"] = PhoneRun.Png(60, 60);
                var (output, _) = phone.Run("type WebUrl " + phone.Site + "none.html\ntap go\ntap images\nscreen\n"
                    + "type WebUrl " + phone.Site + "a.html\ntap go\ntap images\nback\ntap images\nscreen\n");

                Assert.Contains("message: Sorry, I was unable to find any images", output);
                Assert.DoesNotContain("ScanPopup", output);
                Assert.Contains("\n[ ] " + phone.Site + "x.png\nimage 60x60\n[ ] " + phone.Site + "y.png\nimage 60x60\nSavingProgressBar", output);
            }
        }
    }
}
