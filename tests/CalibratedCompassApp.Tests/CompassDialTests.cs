using System.Collections.Generic;
using System.Reflection;
using CalibratedCompassApp.Controls;
using SolarCalculator.Sensors;
using Xunit;

namespace CalibratedCompassApp.Tests
{
    public class CompassDialTests
    {
        [Fact]
        public void ReadingsGiveBearingNameAccuracyAndDeclinationAndTheTapCyclesModesKeptAcrossStarts()
        {
            var run = HostRun.Fresh();
            // The phone-true dial shows the true reading 315. Declination is 315 − 300 = 15.0°.
            // The canvas turns opposite the bearing.
            var output = run.Run("answer cancel", "launch", "compass 300 315 5", "wait 200", "show");
            Assert.Equal("TextBlock #bearingTextBlock \"315°\"", HostRun.Line(output, "#bearingTextBlock"));
            Assert.Equal("TextBlock #headingTextBlock \"NW\"", HostRun.Line(output, "#headingTextBlock"));
            Assert.Contains("TextBlock #phoneTrueLabel \"phone true\"", output);
            Assert.Equal("TextBlock #accuracyTextBlock \"±5.0°\"", HostRun.Line(output, "#accuracyTextBlock"));
            Assert.Equal("TextBlock #magDeclinationTextBlock \"15.0°\"", HostRun.Line(output, "#magDeclinationTextBlock"));
            Assert.Equal("Canvas #compassCanvas angle=-315", HostRun.Line(output, "#compassCanvas"));

            // The corrected line is hidden without location use: phone true -> magnetic -> phone true.
            output = run.Run("tap compassDail", "wait 100", "show");
            Assert.Equal("TextBlock #headingTextBlock \"NWbW\"", HostRun.Line(output, "#headingTextBlock"));
            Assert.Contains("TextBlock #magneticLabel \"magnetic\"", output);
            output = run.Run("tap compassDail", "wait 100", "show");
            Assert.Equal("TextBlock #bearingTextBlock \"315°\"", HostRun.Line(output, "#bearingTextBlock"));

            // A third tap leaves magnetic mode chosen. The new process must start in it and show
            // 300, not 315.
            run.Run("tap compassDail", "back");
            output = HostRun.NewProcess().Run("answer cancel", "launch", "compass 300 315 5", "wait 200", "show");
            Assert.Equal("TextBlock #bearingTextBlock \"300°\"", HostRun.Line(output, "#bearingTextBlock"));
        }

        [Fact]
        public void CalibrationShowsTheAccuracyUntilDone()
        {
            var run = HostRun.Fresh();
            var output = run.Run("answer cancel", "launch", "calibrate", "compass 300 315 12", "wait 100", "show");
            Assert.Equal("TextBlock #calibrationTextBlock \"12.0°\"", HostRun.Line(output, "#calibrationTextBlock"));
            // An accuracy of 8 already counts as done and 12 does not.
            output = run.Run("compass 300 315 8", "wait 100", "show");
            Assert.Equal("TextBlock #calibrationTextBlock \"Complete!\"", HostRun.Line(output, "#calibrationTextBlock"));
            output = run.Run("click calibrationButton", "compass 300 315 8", "wait 100", "show");
            // Only the latest main page rendering is checked, as earlier ones still hold the
            // panel.
            Assert.DoesNotContain("#calibrationStackPanel", output.Substring(output.LastIndexOf("MainPage")));
            Assert.Equal("TextBlock #accuracyTextBlock \"±8.0°\"", HostRun.Line(output, "#accuracyTextBlock"));
        }

        /// <summary>
        /// A point is 360 / 32 = 11.25° wide. 355 is 5° from north, inside the 5.625° half-point,
        /// so it reads N. 350 is 10° away, so it reads NbW.
        /// </summary>
        [Theory]
        [InlineData(355, "N")]
        [InlineData(5, "N")]
        [InlineData(270, "W")]
        [InlineData(315, "NW")]
        [InlineData(350, "NbW")]
        public void HeadingNamesAreThe32PointsOfTheCompass(double bearing, string name)
        {
            var run = HostRun.Fresh();
            run.Run("answer cancel", "launch");
            var dial = run.Element<CompassDialControl>("compassControl1");
            // CompassBoxing is private and reached by name, so renaming it breaks this test.
            var boxing = typeof(CompassDialControl).GetMethod("CompassBoxing", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Equal(name, boxing.Invoke(dial, new object[] { bearing }));
        }

        /// <summary>
        /// Across north the gap counts as 10°, not 350°. For these inputs the average moves 1.5°
        /// (355 → 356.5, 5 → 3.5). The filter moves 8° (355 → 363 wrapped to 3, 5 → −3 wrapped to
        /// 357).
        /// </summary>
        [Theory]
        [InlineData(355, 5, 356.5, 3)]
        [InlineData(5, 355, 3.5, 357)]
        public void SmoothingGoesTheShortWayAcrossNorth(double from, double to, double smoothed, double filtered)
        {
            var last = new MockCompassReading(from, from, 5, default, default, 0);
            var next = new MockCompassReading(to, to, 5, default, default, 0);
            var result = MockCompassReading.MovingAverage(new List<MockCompassReading>(), next, last).Value;
            Assert.Equal(smoothed, result.MagneticHeading, 6);
            Assert.Equal(smoothed, result.TrueHeading, 6);

            result = MockCompassReading.LowPassFilter(last, next).Value;
            Assert.Equal(filtered, result.MagneticHeading, 6);
            Assert.Equal(filtered, result.TrueHeading, 6);
        }

        [Fact]
        public void WithTheCorrectedLineShownTheTapCyclesThroughAllThreeModes()
        {
            var run = HostRun.WithLocation(0);
            var output = run.Run("position -41.29 174.78 0", "compass 100 103 5", "wait 100", "show");
            Assert.Contains("TextBlock #magnecticDeclinationLabel \"corrected true\"", output);
            // The cycle from corrected true is magnetic (100), phone true (103), then corrected
            // true again (123).
            output = run.Run("tap compassDail", "wait 100", "show");
            Assert.Equal("TextBlock #bearingTextBlock \"100°\"", HostRun.Line(output, "#bearingTextBlock"));
            output = run.Run("tap compassDail", "wait 100", "show");
            Assert.Equal("TextBlock #bearingTextBlock \"103°\"", HostRun.Line(output, "#bearingTextBlock"));
            output = run.Run("tap compassDail", "wait 100", "show");
            Assert.Equal("TextBlock #bearingTextBlock \"123°\"", HostRun.Line(output, "#bearingTextBlock"));

            // A westerly declination reported by the phone is taken off with its sign.
            output = run.Run("compass 40 37 5", "wait 100", "show");
            Assert.Equal("TextBlock #bearingTextBlock \"63°\"", HostRun.Line(output, "#bearingTextBlock"));
        }
    }
}
