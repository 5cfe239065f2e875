/*
 * Draws a compass dial driven by a compass sensor wrapper. Each sensor event is smoothed through
 * MockCompassReading.MovingAverage and its values are stored in fields, and a 30 ms
 * DispatcherTimer reads those fields to draw the magnetic, phone-true and corrected-true lines,
 * rotate the rose canvas and show the bearing with its 32-point name. The compass is created on
 * the first call to Start or ToggleCompass, not in the constructor. Tapping the dial cycles three
 * orientation modes and saves the choice to App.OrientationMode. A calibrate event sets a flag
 * that makes each tick show heading accuracy until the calibration button clears it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Xna.Framework;
using SolarCalculator.Sensors;

namespace CalibratedCompassApp.Controls
{
    public partial class CompassDialControl : UserControl
    {
        /// <summary>
        /// Picks which heading the dial turns to and prints; timer_Tick switches on it each tick,
        /// and the tap handlers and CorrectedTrueVisible change it.
        /// </summary>
        private CompassDialControl.Orientation OrientateTo { get; set; }

        public CompassDialControl()
        {
            this.InitializeComponent();

            // use appropriate brushes based on device Theme
            if (this.LightThemeEnabled)
            {
                this.imageBrush1.ImageSource = (new ImageSourceConverter()).ConvertFromString("/Resources/Images/CompassRoseWhite.png") as ImageSource;
            }
            else
            {
                this.imageBrush1.ImageSource = (new ImageSourceConverter()).ConvertFromString("/Resources/Images/CompassRoseBlack.png") as ImageSource;
            }

            // Starts in the mode kept in App.OrientationMode; until a declination is given (it is
            // set to null just below) the corrected heading equals the phone's true heading.
            this.OrientateTo = App.OrientationMode;

            this.ActualMagneticDeclination = null;

            // This setting belongs to the application host, so it turns the frame rate counter off
            // for the whole app, not just this control.
            Application.Current.Host.Settings.EnableFrameRateCounter = false;

            // Without compass support the timer is never created and stays null, which is why
            // StopCompass checks it for null.
            if (!CompassWrapper.IsSupported)
            {
                return;
            }
            timer = new DispatcherTimer();
            // This is the redraw rate, about 33 ticks a second. It is separate from the sensor
            // update interval of 20 ms that Start sets.
            timer.Interval = TimeSpan.FromMilliseconds(30);
            timer.Tick += new EventHandler(this.timer_Tick);
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            ToggleCompass();
        }

        public void ToggleCompass()
        {
            // It stops only when the compass exists, reports valid data and the timer is running.
            // In every other case, including the first call, it starts.
            if ((this.compass != null) && this.compass.IsDataValid && this.timer.IsEnabled)
            {
                StopCompass();
                return;
            }
            this.Start();
        }

        public void Start()
        {
            // The compass is created and its handlers attached only once, so later Start calls
            // reuse it without adding the handlers again.
            if (this.compass == null)
            {
                this.compass = CompassWrapper.Instance();
                this.compass.TimeBetweenUpdates = TimeSpan.FromMilliseconds(20.0);
                this.compass.CurrentValueChanged += new EventHandler<Microsoft.Devices.Sensors.SensorReadingEventArgs<MockCompassReading>>(this.compass_CurrentValueChanged);
                this.compass.Calibrate += new EventHandler<Microsoft.Devices.Sensors.CalibrationEventArgs>(this.compass_Calibrate);
            }
            // If starting the sensor throws InvalidOperationException, it is ignored, and because
            // StartCompass starts the sensor first, the timer is then not started either.
            try
            {
                this.StartCompass();
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Running smoothed reading. It stays null until the first event, which makes MovingAverage
        /// use its history list that one time and plain smoothing against this value afterwards.
        /// </summary>
        private MockCompassReading? lastCompassReading = null;

        private void compass_CurrentValueChanged(object sender, Microsoft.Devices.Sensors.SensorReadingEventArgs<MockCompassReading> e)
        {
            // The first call passes null and gets the raw reading back. Each later call blends the
            // new reading into the previous result.
            this.lastCompassReading = MockCompassReading.MovingAverage(e.SensorReading, this.lastCompassReading);
            isDataValid = this.compass.IsDataValid;
            trueHeading = this.lastCompassReading.Value.TrueHeading;
            magneticHeading = this.lastCompassReading.Value.MagneticHeading;
            magneticDeclination = this.lastCompassReading.Value.MagneticDeclination;
            headingAccuracy = this.lastCompassReading.Value.HeadingAccuracy;
            rawMagnetometerReading = this.lastCompassReading.Value.MagnetometerReading;
        }

        /// <summary>
        /// The latest smoothed values are written by the sensor handler and read by timer_Tick.
        /// Only the newest set is kept.
        /// </summary>
        double magneticHeading;
        double trueHeading;
        double headingAccuracy;
        double magneticDeclination;
        Vector3 rawMagnetometerReading;
        bool isDataValid;

        private void timer_Tick(object sender, EventArgs e)
        {
            if (!calibrating)
            {
                this.magDeclinationTextBlock.Text = magneticDeclination.ToString("0.0°");
                this.accuracyTextBlock.Text = "±" + this.headingAccuracy.ToString("0.0°");

                // Centre of the heading grid. Half the height also serves as the length of every
                // heading line.
                double x = this.headingGrid.ActualWidth / 2;
                double y = this.headingGrid.ActualHeight / 2;

                this.magneticLine.X1 = x;
                this.magneticLine.Y1 = y;
                // For heading 0 the end point is (x, 0), straight up. For heading 90 it is (x - y,
                // y), y pixels left of the centre.
                this.magneticLine.X2 = x - (y * Math.Sin(MathHelper.ToRadians((float)this.magneticHeading)));
                this.magneticLine.Y2 = y - (y * Math.Cos(MathHelper.ToRadians((float)this.magneticHeading)));

                this.trueLine.X1 = x;
                this.trueLine.Y1 = y;
                this.trueLine.X2 = x - (y * Math.Sin(MathHelper.ToRadians((float)this.trueHeading)));
                this.trueLine.Y2 = y - (y * Math.Cos(MathHelper.ToRadians((float)this.trueHeading)));

                // Stays the phone's own true heading when no declination has been given, and the
                // corrected line is then not recomputed.
                var calculatedTrueHeading = this.trueHeading;
                if (ActualMagneticDeclination.HasValue)
                {
                    // The result is trueHeading - reported declination + ActualMagneticDeclination.
                    // Example: true 100, reported 3, actual 10 gives 107; true 94, reported -6,
                    // actual 10 gives 110.
                    calculatedTrueHeading = (this.trueHeading - magneticDeclination + ActualMagneticDeclination.Value) % 360;
                    // Stores the gap between the given and the reported declination, for example
                    // 10 - 3 = 7.
                    App.CompassCorrection = ActualMagneticDeclination.Value - magneticDeclination;
                    // The % operator keeps the sign of the dividend, so the result can be
                    // negative. For example, true 2, reported 10 and actual 1 give -7, which
                    // becomes 353.
                    if (calculatedTrueHeading < 0)
                    {
                        calculatedTrueHeading = 360 + (calculatedTrueHeading);
                    }
                    this.calcTrueLine.X1 = x;
                    this.calcTrueLine.Y1 = y;
                    this.calcTrueLine.X2 = x - (y * Math.Sin(MathHelper.ToRadians((float)calculatedTrueHeading)));
                    this.calcTrueLine.Y2 = y - (y * Math.Cos(MathHelper.ToRadians((float)calculatedTrueHeading)));
                    
                }

                // All three labels are hidden first, and the switch below shows only the one for
                // the current mode.
                this.magneticLabel.Visibility = Visibility.Collapsed;

                this.magnecticDeclinationLabel.Visibility = Visibility.Collapsed;

                this.phoneTrueLabel.Visibility = Visibility.Collapsed;

                switch (this.OrientateTo)
                {
                    // Without a declination this mode shows the phone's true heading, because
                    // calculatedTrueHeading was not changed.
                    case Orientation.CorrectedTrueNorth:
                        bearingTextBlock.Text = calculatedTrueHeading.ToString("0°");
                        RotateToHeading(calculatedTrueHeading);
                        headingTextBlock.Text = CompassBoxing(calculatedTrueHeading);
                        bearingTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                        this.magnecticDeclinationLabel.Visibility = Visibility.Visible;
                        break;
                    case Orientation.MagneticNorth:
                        bearingTextBlock.Text = magneticHeading.ToString("0°");
                        RotateToHeading(magneticHeading);
                        headingTextBlock.Text = CompassBoxing(magneticHeading);
                        bearingTextBlock.Foreground = DataTextBrush;
                        this.magneticLabel.Visibility = Visibility.Visible;
                        break;
                    case Orientation.PhoneTrueNorth:
                        bearingTextBlock.Text = trueHeading.ToString("0°");
                        RotateToHeading(trueHeading);                     
                        headingTextBlock.Text = CompassBoxing(trueHeading);
                        bearingTextBlock.Foreground = new SolidColorBrush(Colors.Orange);
                        this.phoneTrueLabel.Visibility = Visibility.Visible;
                        break;
                }
            }
            else
            {

                // While calibrating, an accuracy of 10° or less counts as done. The panel still
                // stays up until the button clears the flag.
                if (this.headingAccuracy <= 10.0)
                {
                    calibrationTextBlock.Foreground = new SolidColorBrush(Colors.Green);
                    calibrationTextBlock.Text = "Complete!";
                }
                else
                {
                    calibrationTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    calibrationTextBlock.Text = this.headingAccuracy.ToString("0.0°");
                }
            }
        }

        bool calibrating = false;

        /// <summary>
        /// Shows the calibration panel through the Dispatcher and sets the flag, so that the next
        /// ticks show accuracy instead of turning the dial.
        /// </summary>
        private void compass_Calibrate(object sender, Microsoft.Devices.Sensors.CalibrationEventArgs e)
        {
            this.Dispatcher.BeginInvoke(() =>
            {
                this.calibrationStackPanel.Visibility = System.Windows.Visibility.Visible;
            });
            this.calibrating = true;
        }

        /// <summary>
        /// Hides the panel and clears the flag, so the next tick goes back to drawing the dial.
        /// </summary>
        private void calibrationButton_Click(object sender, RoutedEventArgs e)
        {
            this.calibrationStackPanel.Visibility = System.Windows.Visibility.Collapsed;
            this.calibrating = false;
        }

        /// <summary>
        /// The sensor is started before the timer, so a sensor that fails to start leaves the timer
        /// stopped.
        /// </summary>
        private void StartCompass()
        {
            this.compass.Start();
            this.timer.Start();
        }

        /// <summary>
        /// Both null checks let this run before Start has ever been called, or when the timer was
        /// never created.
        /// </summary>
        internal void StopCompass()
        {
            if (this.compass != null)
            {
                this.compass.Stop();
            }
            if (this.timer != null)
            {
                this.timer.Stop();
            }
        }

        /// <summary>
        /// Turns the rose opposite to the heading, for example -90° for heading 90, so that the
        /// rose's north stays aligned with north. If the canvas has no RotateTransform, nothing
        /// happens.
        /// </summary>
        private void RotateToHeading(double heading)
        {
            RotateTransform rotateTransform = this.compassCanvas.RenderTransform as RotateTransform;
            if (rotateTransform != null)
            {
                rotateTransform.Angle = -1.0 * heading;
            }
        }

        private CompassWrapper compass;
        private DispatcherTimer timer;

        /// <summary>
        /// Brush used for the magnetic bearing text, taken from the heading grid's resources for
        /// the current theme. Because of the as cast it is null if the resource is not a Brush.
        /// </summary>
        public Brush DataTextBrush
        {
            get
            {
                if (LightThemeEnabled)
                {
                    return this.headingGrid.Resources["TextBlockColorBrushLight"] as Brush;
                }
                else
                {
                    return this.headingGrid.Resources["TextBlockColorBrushDark"] as Brush;
                }
            }
        }

        /// <summary>
        /// whether or not this device is operating using the Light theme.
        /// </summary>
        public Boolean LightThemeEnabled
        {
            get
            {
                // The theme is read from the application resources once, and the result is cached
                // in the nullable field.
                if (_LightThemeEnabled == null)
                {
                    _LightThemeEnabled = (Visibility)Application.Current.Resources["PhoneLightThemeVisibility"] == Visibility.Visible;
                }
                return _LightThemeEnabled.Value;
            }
        }
        private Boolean? _LightThemeEnabled = null;

        public System.Windows.Visibility DetailsVisibility
        {
            get
            {
                return this.detailsGrid.Visibility;
            }

            set
            {
                this.detailsGrid.Visibility = value;
            }
        }

        /// <summary>
        /// Collapsing the corrected line while in corrected mode drops the dial to PhoneTrueNorth.
        /// This change is not written back to App.OrientationMode.
        /// </summary>
        public System.Windows.Visibility CorrectedTrueVisible
        {
            get
            {
                return this.calcTrueLine.Visibility;
            }

            set
            {
                this.calcTrueLine.Visibility = value;
                if (value == Visibility.Collapsed && this.OrientateTo == Orientation.CorrectedTrueNorth)
                    this.OrientateTo = Orientation.PhoneTrueNorth;
            }
        }

        /// <summary>
        /// Setting a value shows the corrected line and the declination label, and setting null
        /// hides both. compassDail_Tap reads the line's visibility to decide whether the corrected
        /// mode can be reached.
        /// </summary>
        public double? ActualMagneticDeclination
        {
            get
            {
                return _actualMagneticDeclination;
            }
            set
            {
                this._actualMagneticDeclination = value;
                if (this._actualMagneticDeclination.HasValue)
                {
                    this.calcTrueLine.Visibility = Visibility.Visible;
                    this.magnecticDeclinationLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.calcTrueLine.Visibility = Visibility.Collapsed;
                    this.magnecticDeclinationLabel.Visibility = Visibility.Collapsed;
                }
            }
        }
        private double? _actualMagneticDeclination;

        private void StackPanel_Tap(object sender, GestureEventArgs e)
        {
            compassDail_Tap(sender, e);
        }

        /// <summary>
        /// Cycles CorrectedTrueNorth, then MagneticNorth, then PhoneTrueNorth, and back to
        /// corrected only while the corrected line is visible; otherwise it goes back to
        /// MagneticNorth.
        /// </summary>
        private void compassDail_Tap(object sender, GestureEventArgs e)
        {
            switch (this.OrientateTo)
            {
                case Orientation.CorrectedTrueNorth:
                    this.OrientateTo = Orientation.MagneticNorth;
                    break;
                case Orientation.MagneticNorth:
                    this.OrientateTo = Orientation.PhoneTrueNorth;
                    break;
                case Orientation.PhoneTrueNorth:
                    if (this.CorrectedTrueVisible == Visibility.Visible)
                    {
                        this.OrientateTo = Orientation.CorrectedTrueNorth;
                    }
                    else
                    {
                        this.OrientateTo = Orientation.MagneticNorth;
                    }
                    break;
            }
            App.OrientationMode = this.OrientateTo;
        }

        private string CompassBoxing(double bearing)
        {
            // Each of the 32 points covers 360/32 = 11.25°, and the first covers ±5.625° around
            // north.
            double increment = 360d / 32;
            double halfIncrement = increment / 2;

            // It starts at 1 because any bearing reaching the loop is at least 5.625°.
            int index = 1;
            // Bearings above 354.375 or below 5.625 are north, which also covers 360 and negative
            // values.
            if (bearing > (360d - halfIncrement) || bearing < halfIncrement)
            {
                index = 0;
            }
            else
            {
                // Moves index forward until the bearing lies in that point's span; 50° stops at 4,
                // since 50 > 39.375 but not > 50.625.
                while (bearing > halfIncrement + index * increment)
                {
                    index++;
                }
            }
            // Listed clockwise from north in 11.25° steps, so index 8 is E and index 16 is S. The
            // loop stops at 31 for 354.375, so the index never leaves the array.
            string[] directions = { 
                                        "N",   "NbE", "NNE", "NEbN",
		                                "NE",  "NEbE", "ENE", "EbN",
	                                    "E",   "EbS", "ESE", "SEbE",
	                                    "SE",  "SEbS", "SSE", "SbE",
	                                    "S",   "SbW", "SSW", "SWbS",
	                                    "SW",  "SWbW", "WSW", "WbS",
	                                    "W",   "WbN", "WNW", "NWbW",
	                                    "NW",  "NWbN", "NNW", "NbW"
                                };
            return directions[index];
        }

        /// <summary>
        /// The declared order matches the order the tap handler cycles through.
        /// </summary>
        public enum Orientation
        {
            CorrectedTrueNorth,
            MagneticNorth,
            PhoneTrueNorth,
        }
    }
}
