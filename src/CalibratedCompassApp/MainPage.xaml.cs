/*
 * Code-behind for the main compass page, which links a compass control to a magnetic declination
 * control. When the declination control reports a new declination, the raw value is parsed and
 * passed to the compass so it can correct its heading. Start runs when the page loads. It starts
 * the compass and, if location use is allowed, a location lookup. Every handler that navigates
 * away calls Stop first, so the compass and the location watcher are stopped before the next page
 * opens. When location use is off, the user is offered a shortcut to the settings page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.IO.IsolatedStorage;
using CalibratedCompassApp.Controls;
using System.ComponentModel;
using System.Device.Location;
using GalaSoft.MvvmLight.Command;


namespace CalibratedCompassApp
{
    public partial class MainPage
    {

        

        public MainPage()
        {
            this.InitializeComponent();
            // This subscription is made once here, so each declination update from the control
            // reaches the compass for the page's lifetime.
            magneticDeclinationControl1.PropertyChanged += magDec_PropertyChanged;
            Loaded += MainPage_Loaded;
            
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            Start();
        }

        private void toggleCompass_Click(object sender, EventArgs e)
        {
            // The declination panel's own visibility holds the toggle state, and the compass
            // details are kept in step with it.
            switch (magneticDeclinationControl1.Visibility)
            {
                case Visibility.Collapsed:
                    magneticDeclinationControl1.Visibility = Visibility.Visible;
                    compassControl1.DetailsVisibility = Visibility.Visible;
                    break;
                case Visibility.Visible:
                    magneticDeclinationControl1.Visibility = Visibility.Collapsed;
                    compassControl1.DetailsVisibility = Visibility.Collapsed;
                    break;
            }
        }

        void magDec_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This reads the inner model's raw Declination string, not the control's formatted
            // Declination, which ends in a degree sign and would not parse.
            if (e.PropertyName == "Declination")
                compassControl1.ActualMagneticDeclination = double.Parse(magneticDeclinationControl1.MagneticDeclination.Declination);
        }

        

        private void ApplicationBarIconButtonLocation_Click(object sender, EventArgs e)
        {
            if (!App.UseLocationServices)
            {
                MessageBoxResult result = MessageBox.Show("Please enable \"Use device location\" in the settings to use this feature. Go to settings now?", "Location Services Required", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    // The settings handler is reused so the compass and location watcher are
                    // stopped before navigating.
                    ApplicationBarIconButtonSettings_Click(sender, e);
                }
            }
            else
            {
                magneticDeclinationControl1.StartLocationCheck();
            }
        }

        private void ApplicationBarIconButtonAbout_Click(object sender, EventArgs e)
        {
            Stop();
            this.NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        void Stop()
        {
            compassControl1.StopCompass();
            magneticDeclinationControl1.StopLocationCheck();
        }

        void Start()
        {
            compassControl1.Start();
            if (!App.UseLocationServices)
            {
                // No location lookup is started in this branch, so no declination is obtained and
                // the corrected true reading is hidden.
                compassControl1.CorrectedTrueVisible = System.Windows.Visibility.Collapsed;
                MessageBoxResult result = MessageBox.Show("Please enable \"Use device location\" in the settings to determine magnetic declination. Go to settings now?", "Location Services Required", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    // There is no sender or event data here, so null and EventArgs.Empty are
                    // passed; the settings handler ignores both.
                    ApplicationBarIconButtonSettings_Click(null, EventArgs.Empty);
                }
            }
            else
            {
                compassControl1.CorrectedTrueVisible = System.Windows.Visibility.Visible;
                magneticDeclinationControl1.StartLocationCheck();
            }
        }

        private void ApplicationBarIconButtonSettings_Click(object sender, EventArgs e)
        {
            Stop();
            this.NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        private void ApplicationBarIconButtonVision_Click(object sender, EventArgs e)
        {
            Stop();
            this.NavigationService.Navigate(new Uri("/AugmentedRealityPage.xaml", UriKind.Relative));
        }
    }
}
