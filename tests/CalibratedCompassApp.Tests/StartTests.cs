/*
 * Checks that a first launch on a fresh phone prompts for location services, shows the main page
 * with its settings button and about menu, and reports a tap on an unknown element without ending
 * the host.
 */
using Xunit;

namespace CalibratedCompassApp.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchShowsTheMainPageAndOffersTheSettings()
        {
            var output = HostRun.Fresh().Run("answer cancel", "launch", "show", "tap nothing");

            Assert.Contains("MessageBox: Location Services Required:", output);
            Assert.Contains("-> Cancel", output);
            Assert.Contains("MainPage", output);
            Assert.Contains("TextBlock #accuracyLabel \"Accuracy: \"", output);
            Assert.Contains("TextBlock #declinationTextBlock \"Magnetic declination:\"", output);
            Assert.Contains("  button \"settings\"", output);
            Assert.Contains("  menu \"about\"", output);
            Assert.Contains("error: no UIElement nothing on this page", output);
        }
    }
}
