using System.Text;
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
    }
}
