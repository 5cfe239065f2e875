/*
 * Checks how the main page shows the online declination, with the app's web requests sent through
 * a local proxy to a DeclinationServer. RunThroughService swaps WebRequest.DefaultWebProxy around
 * a HostRun and restores it even when an assertion fails.
 */
using System.Globalization;
using System.Net;
using DeclinationService;
using Xunit;

namespace CalibratedCompassApp.Tests
{
    public class OnlineDeclinationTests
    {
        /// <summary>Runs the commands with the app's requests routed to the service's stand-in, until the text shows.</summary>
        private static string RunThroughService(HostRun run, string expected, params string[] commands)
        {
            // Kept so later tests still see the real proxy.
            var saved = WebRequest.DefaultWebProxy;
            using (var service = new DeclinationServer(0))
            {
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + service.Port);
                try
                {
                    var output = run.Run(commands);
                    // The reply comes back asynchronously, so after the commands the page is
                    // polled with at most 50 more rounds of "wait 100" then "show", stopping once
                    // the expected text appears.
                    for (int i = 0; i < 50 && !output.Contains(expected); i++)
                    {
                        output += run.Run("wait 100", "show");
                    }
                    return output;
                }
                finally
                {
                    WebRequest.DefaultWebProxy = saved;
                }
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        public void AFixShowsWhatTheServiceAnswers(string culture)
        {
            var saved = CultureInfo.CurrentCulture;
            // The default thread culture is set too, so threads the app starts format under the
            // same culture. "" gives the invariant culture, and "de-DE" uses a comma decimal
            // separator, yet both cases expect the same text.
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(culture);
            try
            {
                // List index 2 maps to Online_IGRF.
                var run = HostRun.WithLocation(2);
                var expected = DeclinationTests.ShownToday(-41.29, 174.78);
                var output = RunThroughService(run, expected, "position -41.29 174.78 0");
                // -41.29 gives 0.29 × 60 = 17.4', so 17' and 0.4 × 60 = 24"; 174.78 gives 46.8',
                // so 46' and 48".
                Assert.Equal("TextBlock #latitudeValueTextBlock \"S41°17'24\" E174°46'48\"\"", HostRun.Line(output, "#latitudeValueTextBlock"));
                Assert.Equal("TextBlock #declinationValueTextBlock \"" + expected + "\"", HostRun.Line(output, "#declinationValueTextBlock"));
                Assert.DoesNotContain("MessageBox", output);
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void AReplyWithoutAResultShowsTheServiceFailed()
        {
            var run = HostRun.WithLocation(2);
            // A latitude of 95 lies outside ±90; the test expects a reply without a result, a
            // failure message box, and an empty declination text.
            var output = RunThroughService(run, "MessageBox", "position 95 0 0");
            Assert.Contains("MessageBox: Magnetic Declination: Web service request failed -> OK", output);
            Assert.Equal("TextBlock #declinationValueTextBlock \"\"", HostRun.Line(output, "#declinationValueTextBlock"));
        }
    }
}
