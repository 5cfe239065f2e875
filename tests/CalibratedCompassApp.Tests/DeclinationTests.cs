using System;
using System.Device.Location;
using System.IO;
using System.Windows.Resources;
using RawCompass.Controls;
using Xunit;

namespace CalibratedCompassApp.Tests
{
    public class DeclinationTests
    {
        /// <summary>The model built from one of the app's bundled coefficient files.</summary>
        private static MagneticVariationModel Model(string file)
        {
            // The coefficient files must be copied into a Data folder beside the test assembly.
            var stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Data", file));
            return new MagneticVariationModel(new StreamResourceInfo(stream, null));
        }

        /// <summary>The declination text the main page shows today at a position, from the bundled IGRF-11 model.</summary>
        internal static string ShownToday(double latitude, double longitude)
        {
            // Uses today's date and altitude 0, so the expected text tracks the date as the app's
            // does. Formatting follows the current culture.
            return string.Format("{0:0.0}°", Model("IGRF11.COF").Calc_MagVar(DateTime.Now, latitude, longitude, 0).Declination);
        }

        [Fact]
        public void AFixShowsThePositionAndDeclinationAndCorrectsTheDial()
        {
            var run = HostRun.WithLocation(0);
            var output = run.Run("position -41.29 174.78 0", "wait 200", "compass 100 103 5", "wait 200", "show");

            // 0.29° × 60 = 17.4', shown as 17'24". 0.78° × 60 = 46.8', shown as 46'48".
            Assert.Equal("TextBlock #latitudeValueTextBlock \"S41°17'24\" E174°46'48\"\"", HostRun.Line(output, "#latitudeValueTextBlock"));
            Assert.Equal("TextBlock #declinationValueTextBlock \"" + ShownToday(-41.29, 174.78) + "\"", HostRun.Line(output, "#declinationValueTextBlock"));
            // Only the leading "0.0" of the yearly change is fixed. The remaining digits vary with
            // the date.
            Assert.Matches("TextBlock #perYearValueTextBlock \"0\\.0\\d+° per year\"", HostRun.Line(output, "#perYearValueTextBlock"));
            Assert.DoesNotContain("MessageBox", output);
            Assert.Contains("TextBlock #magnecticDeclinationLabel \"corrected true\"", output);
            Assert.Equal("TextBlock #bearingTextBlock \"123°\"", HostRun.Line(output, "#bearingTextBlock"));
            Assert.Equal("TextBlock #headingTextBlock \"SEbE\"", HostRun.Line(output, "#headingTextBlock"));

            // The watcher stops after each fix; the location button asks for a new one.
            output = run.Run("position 0 0 0", "wait 100", "show");
            Assert.Equal("TextBlock #declinationValueTextBlock \"" + ShownToday(-41.29, 174.78) + "\"", HostRun.Line(output, "#declinationValueTextBlock"));
            output = run.Run("click location", "position 0 0 0", "wait 100", "show");
            Assert.Equal("TextBlock #declinationValueTextBlock \"" + ShownToday(0, 0) + "\"", HostRun.Line(output, "#declinationValueTextBlock"));

            // A position handed to the control directly is worked out and shown the same way.
            run.Element<MagneticDeclinationControl>("magneticDeclinationControl1").CurrentLocationCheck(new GeoCoordinate(-41.29, 174.78));
            output = run.Run("show");
            Assert.Equal("TextBlock #declinationValueTextBlock \"" + ShownToday(-41.29, 174.78) + "\"", HostRun.Line(output, "#declinationValueTextBlock"));

            output = run.Run("click details", "show");
            Assert.DoesNotContain("#magneticDeclinationControl1", output);
            Assert.DoesNotContain("#detailsGrid", output);
            output = run.Run("click details", "show");
            Assert.Contains("#magneticDeclinationControl1", output.Substring(output.LastIndexOf("MainPage")));
        }

        [Fact]
        public void WithoutLocationUseTheLocationButtonOffersTheSettings()
        {
            // Cancel answers the launch prompt. OK answers the prompt raised by the location
            // button, and leads to the settings page.
            var output = HostRun.Fresh().Run("answer cancel", "launch", "answer ok", "click location", "show");
            Assert.Contains("MessageBox: Location Services Required: Please enable \"Use device location\" in the settings to use this feature. Go to settings now? -> OK", output);
            // Skips "-> OK" (five characters) and its line break.
            Assert.StartsWith("SettingsPage", output.Substring(output.LastIndexOf("-> OK") + 6));
        }

        [Theory]
        [InlineData("IGRF11.COF", 2010, 1, 1, 0, 0, 0, -6.1, 8.0)]
        [InlineData("IGRF11.COF", 2013, 2, 2, 1300, 48.123, 16.123, 3.55, 7.4)]
        [InlineData("WMM2010.COF", 2010, 1, 1, 0, 80, 0, -6.13, double.NaN)]
        [InlineData("WMM2010.COF", 2010, 1, 1, 0, -80, 240, 70.21, double.NaN)]
        public void ModelsGiveThePublishedDeclinations(string file, int year, int month, int day, double altitude, double latitude, double longitude, double declination, double change)
        {
            var result = Model(file).Calc_MagVar(new DateTime(year, month, day), latitude, longitude, altitude);
            // Declination must match within ±0.02° and yearly change within ±0.2°. NaN skips the
            // change check.
            Assert.InRange(result.Declination, declination - 0.02, declination + 0.02);
            if (!double.IsNaN(change))
            {
                Assert.InRange(result.DecChangeYear, change - 0.2, change + 0.2);
            }
        }
    }
}
