/*
 * Settings page that shows and edits two values kept as static members on App: the location-use
 * flag and the choice of declination model. The values are copied into the controls when the page
 * loads. They are written back when the page is left, so every navigation away, including Back,
 * commits the current choices.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using CalibratedCompassApp.Controls;
using Microsoft.Phone.Controls;
using System.Device.Location;
using Microsoft.Phone.Tasks;

namespace CalibratedCompassApp
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        public SettingsPage()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(SettingsPage_Loaded);
        }

        void SettingsPage_Loaded(object sender, RoutedEventArgs e)
        {
            chkUseDeviceLocation.IsChecked = App.UseLocationServices;
            // List positions are 0 for IGRF, 1 for WMM and 2 for Woolf, and OnNavigatedFrom must
            // use the same mapping.
            switch (App.MagneticDeclinationModelValue)
            {
                case MagneticVariationModel.MagneticDeclinationModel.IGRF:
                    lstModel.SelectedIndex = 0;
                    break;
                case MagneticVariationModel.MagneticDeclinationModel.WMM:
                    lstModel.SelectedIndex = 1;
                    break;
                case MagneticVariationModel.MagneticDeclinationModel.Woolf:
                    lstModel.SelectedIndex = 2;
                    break;
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            // An indeterminate checkbox reads as null and is stored as false.
            App.UseLocationServices = chkUseDeviceLocation.IsChecked ?? false;
            // Any index outside 0 to 2, such as -1 when nothing is selected, leaves the stored
            // model unchanged.
            switch (lstModel.SelectedIndex)
            {
                case 0:
                    App.MagneticDeclinationModelValue = MagneticVariationModel.MagneticDeclinationModel.IGRF;
                    break;
                case 1:
                    App.MagneticDeclinationModelValue = MagneticVariationModel.MagneticDeclinationModel.WMM;
                    break;
                case 2:
                    App.MagneticDeclinationModelValue = MagneticVariationModel.MagneticDeclinationModel.Woolf;
                    break;

            }

        }

        private void chkUseLocationServices_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void hypWMM_Click(object sender, RoutedEventArgs e)
        {
            // Opens a reference page about the World Magnetic Model in the phone's web browser.
            WebBrowserTask web = new WebBrowserTask();
            web.Uri = new Uri("http://en.wikipedia.org/wiki/World_Magnetic_Model");
            web.Show();
        }

        private void hypIGRF_Click(object sender, RoutedEventArgs e)
        {
            // Opens a reference page about the IGRF model in the phone's web browser.
            WebBrowserTask web = new WebBrowserTask();
            web.Uri = new Uri("http://en.wikipedia.org/wiki/International_Geomagnetic_Reference_Field");
            web.Show();
        }
    }
}
