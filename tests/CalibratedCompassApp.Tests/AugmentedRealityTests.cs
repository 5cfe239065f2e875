using System.IO;
using NewZealandTidesLibrary;
using Xunit;

namespace CalibratedCompassApp.Tests
{
    public class AugmentedRealityTests
    {
        /// <summary>
        /// Searches from the end so only the latest "show" counts. The line two above the label's
        /// TextBlock holds its projected position. Null when the label is absent (index -1) or has
        /// fewer than two lines above it.
        /// </summary>
        private static string LabelPlace(string output, string label)
        {
            var lines = output.Split('\n');
            int at = System.Array.FindLastIndex(lines, l => l.Trim() == "TextBlock \"" + label + "\"");
            return at < 2 ? null : lines[at - 2].Trim();
        }

        [Fact]
        public void AimingPlacesTheLabelsWhereThePhonePointsAndTheKeysHoldAndSave()
        {
            var run = HostRun.Fresh();
            var output = run.Run("answer cancel", "launch", "click vision", "aim 0 0", "wait 100", "show");
            Assert.Equal("ProjectedUiElement at 400,240", LabelPlace(output, "N"));
            // "N 15" sits 240 − 133.3 = 106.7 px above the screen centre at the same x.
            Assert.Equal("ProjectedUiElement at 400,133.3", LabelPlace(output, "N 15"));
            // A label behind the view is not rendered at all.
            Assert.Null(LabelPlace(output, "S"));

            output = run.Run("aim 0 90", "wait 100", "show");
            Assert.Equal("ProjectedUiElement at 400,240", LabelPlace(output, "Zenith"));

            output = run.Run("orientation LandscapeRight", "aim 90 30", "wait 100", "show");
            Assert.Equal("ProjectedUiElement at 400,240", LabelPlace(output, "E 30"));

            // A half-pressed shutter freezes the view: aiming back at north keeps "E 30" centred
            // until release.
            output = run.Run("shutter half", "aim 0 0", "wait 100", "show");
            Assert.Equal("ProjectedUiElement at 400,240", LabelPlace(output, "E 30"));
            output = run.Run("shutter release", "aim 0 0", "wait 100", "show");
            Assert.Equal("ProjectedUiElement at 400,240", LabelPlace(output, "N"));

            output = run.Run("shutter full", "show");
            Assert.Contains("MessageBox: Screen Saved: Compass.jpg saving", output);
            Assert.StartsWith("MainPage", output.Substring(output.LastIndexOf("-> Cancel") + 10));
            var jpeg = File.ReadAllBytes("MediaLibrary/Compass.jpg");
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, jpeg[0..2]);
            // Finds the byte after the first 0xFF of the SOF0 marker, less one, so frame points at
            // 0xFF. Height (480) and width (800) are big-endian at offsets 5–8.
            int frame = System.Array.FindIndex(jpeg, 2, i => i == 0xC0) - 1;
            Assert.Equal(480, (jpeg[frame + 5] << 8) | jpeg[frame + 6]);
            Assert.Equal(800, (jpeg[frame + 7] << 8) | jpeg[frame + 8]);
        }

        [Fact]
        public void TheCompassCorrectionMovesTheLabelsUntilMagneticIsChosen()
        {
            var run = HostRun.WithLocation(0);
            run.Run("position -41.29 174.78 0", "compass 100 103 5", "wait 100", "click vision");
            var correction = 360 - App.CompassCorrection.Value;

            // East is drawn at 90 + 340.4 = 430.4, past 360: at 70.4.
            var output = run.Run(Aim(correction), "wait 100", "show");
            Assert.Equal("ProjectedUiElement at 400,240", LabelPlace(output, "N"));
            output = run.Run(Aim((90 + correction) % 360), "wait 100", "show");
            Assert.Equal("ProjectedUiElement at 400,240", LabelPlace(output, "E"));

            output = run.Run("click magnetic", "aim 0 0", "wait 100", "show");
            Assert.Equal("ProjectedUiElement at 400,240", LabelPlace(output, "N"));
            output = run.Run("click true north", Aim(correction), "wait 100", "show");
            Assert.Equal("ProjectedUiElement at 400,240", LabelPlace(output, "N"));
        }

        private static string Aim(double azimuth)
        {
            // Invariant culture keeps a dot decimal separator whatever culture a test sets, with
            // at most three decimals.
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "aim {0:0.###} 0", azimuth);
        }

        [Theory]
        [InlineData(0, 0, 0, 0, -10)]
        [InlineData(90, 0, 10, 0, 0)]
        [InlineData(0, 90, 0, 10, 0)]
        public void AngleToVectorPutsNorthAtMinusZEastAtXAndTheZenithAtY(double azimuth, double elevation, float x, float y, float z)
        {
            // A radius of 10 scales the unit direction. Four decimals absorb sine/cosine rounding.
            var v = ARHelper.AngleToVector(azimuth, elevation, 10);
            Assert.Equal(x, v.x, 4);
            Assert.Equal(y, v.y, 4);
            Assert.Equal(z, v.z, 4);
        }
    }
}
