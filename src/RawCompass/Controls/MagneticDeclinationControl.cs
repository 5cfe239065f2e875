/*
 * User control that finds the device position and shows the magnetic declination there as
 * bindable, formatted text. StartLocationCheck starts a position watcher. The first reported
 * position is stored in a MagneticDeclination model, the watcher is stopped, and the model is
 * asked for a forecast for that point. The control re-raises the model's change events under the
 * same names, plus Latitude and Longitude when the location changes. Both the control's own
 * bindings and outside listeners, such as a hosting page, see these events. The control is its own
 * DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RawCompass.ViewModel;
using System.Device.Location;

namespace RawCompass.Controls
{
    public class MagneticDeclinationControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        internal Grid LayoutRoot;
        internal TextBlock latitudeTextBlock;
        internal TextBlock latitudeValueTextBlock;
        internal TextBlock declinationTextBlock;
        internal TextBlock declinationValueTextBlock;
        internal TextBlock perYearTextBlock;
        internal TextBlock perYearValueTextBlock;
        private bool _contentLoaded;
        private GeoCoordinateWatcher watcher;
        private MagneticDeclination _magneticDeclination;

 
        /// <summary>
        /// Loads the control's XAML and looks up its named elements; any call after the first
        /// returns at once.
        /// </summary>
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Application.LoadComponent(this, new System.Uri("/CalibratedCompassApp;component/Controls/MagneticDeclinationControl.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.latitudeTextBlock = ((TextBlock)(this.FindName("latitudeTextBlock")));
            this.latitudeValueTextBlock = ((TextBlock)(this.FindName("latitudeValueTextBlock")));
            this.declinationTextBlock = ((TextBlock)(this.FindName("declinationTextBlock")));
            this.declinationValueTextBlock = ((TextBlock)(this.FindName("declinationValueTextBlock")));
            this.perYearTextBlock = ((TextBlock)(this.FindName("perYearTextBlock")));
            this.perYearValueTextBlock = ((TextBlock)(this.FindName("perYearValueTextBlock")));
        }

        public MagneticDeclination MagneticDeclination
        {
            get
            {
                return _magneticDeclination;
            }
            set
            {
                _magneticDeclination = value;
                NotifyPropertyChanged("MagneticDeclination");
            }
        }

        public System.Device.Location.GeoCoordinate Location
        {
            get
            {
                // Without a model, a new empty GeoCoordinate is returned instead of null.
                if (MagneticDeclination == null)
                {
                    return new System.Device.Location.GeoCoordinate();
                }
                return MagneticDeclination.Location;
            }
            set
            {
                // The first assignment creates the model and forwards its change events; later
                // assignments reuse it.
                if (MagneticDeclination == null)
                {
                    MagneticDeclination = new MagneticDeclination();
                    MagneticDeclination.PropertyChanged += MagneticDeclination_PropertyChanged;

                }
 
                MagneticDeclination.Location = value;
                
            }

        }


        

        public string Declination
        {
            get
            {
                if (MagneticDeclination == null)
                {
                    return string.Empty;
                }
                else
                {
                    // The model's string value is parsed, so a non-numeric Declination makes this
                    // getter throw; 12.34 is shown as "12.3°".
                    double value = System.Double.Parse(MagneticDeclination.Declination);
                    return string.Format("{0:0.0}°", value);
                }
            }
        }

        public string DeclinationSv
        {
            get
            {
                if (MagneticDeclination == null)
                {
                    return string.Empty;
                }
                else
                {
                    double value = System.Double.Parse(MagneticDeclination.DeclinationSv);
                    // The value is divided by 60 before display, so 6 is shown as "0.1000° per
                    // year".
                    return string.Format("{0:0.0000}° per year", value / 60);
                }
            }
        }

        public string Latitude
        {
            get
            {
                if (MagneticDeclination == null)
                {
                    return string.Empty;
                }
                else
                {
                    // The latitude is shown with four decimal places; for example, 12.345678 is
                    // shown as "12.3457".
                    return MagneticDeclination.Location.Latitude.ToString("0.0000");
                }
            }
        }

        public string Longitude
        {
            get
            {
                if (MagneticDeclination == null)
                {
                    return string.Empty;
                }
                else
                {
                    return MagneticDeclination.Location.Longitude.ToString("0.0000");
                }
            }
        }




        public MagneticDeclinationControl()
        {
            this.InitializeComponent();

            // The control is its own binding source, so bindings in its XAML resolve against
            // Declination, Latitude and the other properties here.
            DataContext = this;


        }

        public void StartLocationCheck()
        {
            // The watcher and its handlers are created once and reused, so later calls only
            // restart it.
            if (watcher == null)
            {
                watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.Default);
                // Position changes smaller than 20 meters are not reported.
                watcher.MovementThreshold = 20;
                watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);
                watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(watcher_PositionChanged);
            }

            watcher.Start();

        }

        public void CurrentLocationCheck(System.Device.Location.GeoCoordinate location)
        {
            // A missing position, or one whose latitude is NaN, is ignored and leaves any previous
            // model in place.
            if (location == null || Double.IsNaN(location.Latitude))
            {
                return;
            }
            
            Location = location;
            // A new model built from the location replaces the one the setter above created or
            // reused, and this new model's events are forwarded.
            MagneticDeclination = new MagneticDeclination(Location);
            MagneticDeclination.PropertyChanged += MagneticDeclination_PropertyChanged;
           
            MagneticDeclination.GetForecast(location);
                
            
        }

        private void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            switch (e.Status)
            {
                case GeoPositionStatus.Disabled:
                    // Disabled covers both a user refusal and an unavailable service, and the
                    // permission tells them apart.
                    if (watcher.Permission == GeoPositionPermission.Denied)
                    {
                        MessageBox.Show("you have denied this application access to location.");
                    }
                    else
                    {
                        MessageBox.Show("location is not functioning on this device");
                    }
                    break;
                case GeoPositionStatus.Initializing:
                    // location is initializing
                    break;
                case GeoPositionStatus.NoData:
                    MessageBox.Show("location data is not available.");
                    break;
                case GeoPositionStatus.Ready:
                    break;
            }
        }

        private void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<System.Device.Location.GeoCoordinate> e)
        {
            Location = e.Position.Location;
            // Stopping after the first fix means each StartLocationCheck gives one position.
            StopLocationCheck();

            // The Location setter above makes sure the model exists here.
            MagneticDeclination.GetForecast(Location);
            

            
        }

        internal void StopLocationCheck()
        {
            // Does nothing if the watcher was never created.
            if (watcher != null)
            {
                watcher.Stop();
            }
        }

        private void stopLocationButton_Click(object sender, RoutedEventArgs e)
        {
            StopLocationCheck();
        }

        private void locationTextBlock_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            StartLocationCheck();
        }

        private void MagneticDeclination_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // A location change also changes the formatted latitude and longitude, so those
                // are raised too.
                case "Location":
                    NotifyPropertyChanged(e.PropertyName);
                    NotifyPropertyChanged("Latitude");
                    NotifyPropertyChanged("Longitude");
                    
                    break;
                default:
                    // Other names pass through unchanged. Declination and DeclinationSv match the
                    // control's own formatted properties, so bindings to those refresh.
                    NotifyPropertyChanged(e.PropertyName);
                    break;
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }


        

        
              
    }

    
}
