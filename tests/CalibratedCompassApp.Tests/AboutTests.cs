using CalibratedCompassApp.ViewModel;
using Microsoft.Phone.Marketplace;
using Xunit;

namespace CalibratedCompassApp.Tests
{
    public class AboutTests
    {
        [Fact]
        public void TheButtonsReachTheirTasksWithTheViewModelsValues()
        {
            // The queued cancel answers the location prompt shown at launch; the final back leaves
            // the about page.
            var output = HostRun.Fresh().Run("answer cancel", "launch", "click about", "show", "click MailButton", "click BuyButton",
                "click ReviewButton", "click OtherApplicationsButton", "click SupportButton", "back", "show");
            Assert.Contains("Button #BuyButton \"Buy\"", output);
            Assert.Contains("EmailComposeTask: to support@example.com, subject Support Calibrated Compass 1.0.0", output);
            Assert.Contains("MarketplaceDetailTask:", output);
            Assert.Contains("MarketplaceReviewTask:", output);
            Assert.Contains("MarketplaceSearchTask:", output);
            Assert.Contains("WebBrowserTask: http://www.example.com/support", output);
            // Skips the nine-character "-> Cancel" and its line break, so the text after the last
            // cancelled prompt must start with the main page.
            Assert.StartsWith("MainPage", output.Substring(output.LastIndexOf("-> Cancel") + 10));
        }

        [Fact]
        public void TextsComeFromAppResources()
        {
            var model = new AboutViewModel();
            Assert.Equal("Calibrated Compass", model.AppTitle);
            Assert.Equal("Give us a Review", model.ReviewTheApp);
            Assert.Equal("Need Some Help?", model.SupportMessage);
        }

        [Fact]
        public void TheBuyPanelIsHiddenOnceTheAppIsBought()
        {
            // The trial flag is shared static state. It is restored in finally so later tests
            // still see a trial and the Buy panel.
            LicenseInformation.Trial = false;
            try
            {
                var output = HostRun.Fresh().Run("answer cancel", "launch", "click about", "show");
                Assert.DoesNotContain("#BuyPanel", output);
                Assert.Contains("Button #ReviewButton \"Review\"", output);
            }
            finally
            {
                LicenseInformation.Trial = true;
            }
        }
    }
}
