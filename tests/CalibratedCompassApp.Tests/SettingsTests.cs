/*
 * Checks that the settings page writes its choices into App's statics and into saved settings.
 * HostRun.NewProcess clears those statics, so values that show up after it can only come from what
 * was saved.
 */
using Xunit;

namespace CalibratedCompassApp.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ChoicesMadeOnThePageReachTheAppAndSurviveACloseAndANewLaunch()
        {
            // On a fresh phone, "answer ok" replies to the first message box. The asserted lines
            // come from "show", which runs before the checkbox and list are changed.
            var output = HostRun.Fresh().Run("answer ok", "launch", "show", "check chkUseDeviceLocation on", "select lstModel 1", "click hypWMM", "back", "back");
            Assert.Equal("CheckBox #chkUseDeviceLocation \"Use device location\" checked=False", HostRun.Line(output, "#chkUseDeviceLocation"));
            Assert.Equal("ListBox #lstModel selected=0 items=[IGRF, WMM, Woolf]", HostRun.Line(output, "#lstModel"));
            Assert.Contains("WebBrowserTask: http://en.wikipedia.org/wiki/World_Magnetic_Model", output);
            // Exactly one message box appears during the whole run.
            Assert.Equal(1, output.Split("MessageBox").Length - 1);

            // Statics are reset here, so the values asserted below are read back from storage.
            var run = HostRun.NewProcess();
            output = run.Run("launch", "click settings", "show");
            // Location is already enabled, so the second launch raises no prompt.
            Assert.DoesNotContain("MessageBox", output);
            Assert.Equal("CheckBox #chkUseDeviceLocation \"Use device location\" checked=True", HostRun.Line(output, "#chkUseDeviceLocation"));
            Assert.Equal("ListBox #lstModel selected=1 items=[IGRF, WMM, Woolf]", HostRun.Line(output, "#lstModel"));
            Assert.Equal(MagneticVariationModel.MagneticDeclinationModel.WMM, App.MagneticDeclinationModelValue);

            run.Run("back", "deactivate");
            App.UseLocationServices = false;
            App.MagneticDeclinationModelValue = MagneticVariationModel.MagneticDeclinationModel.IGRF;
            // Index 1 persists through a deactivate and a fresh process.
            output = HostRun.NewProcess().Run("launch", "click settings", "show");
            Assert.Equal("ListBox #lstModel selected=1 items=[IGRF, WMM, Woolf]", HostRun.Line(output, "#lstModel"));
        }

        /// <summary>
        /// The list shows IGRF, WMM and Woolf, but index 0 maps to Offline_IGRF and index 2 maps to
        /// Online_IGRF.
        /// </summary>
        [Theory]
        [InlineData(0, MagneticVariationModel.MagneticDeclinationModel.Offline_IGRF)]
        [InlineData(1, MagneticVariationModel.MagneticDeclinationModel.WMM)]
        [InlineData(2, MagneticVariationModel.MagneticDeclinationModel.Online_IGRF)]
        public void TheListIndexAndTheModelMapBothWays(int index, MagneticVariationModel.MagneticDeclinationModel model)
        {
            var run = HostRun.Fresh();
            run.Run("answer ok", "launch", "select lstModel " + index, "answer cancel", "back");
            Assert.Equal(model, App.MagneticDeclinationModelValue);
            var output = run.Run("click settings", "show");
            Assert.Equal("ListBox #lstModel selected=" + index + " items=[IGRF, WMM, Woolf]", HostRun.Line(output, "#lstModel"));
        }
    }
}
