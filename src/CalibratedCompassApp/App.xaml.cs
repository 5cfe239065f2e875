using System;
using System.Diagnostics;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows;
using System.Windows.Navigation;
using CalibratedCompassApp.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace CalibratedCompassApp
{
    public partial class App : Application
    {
        /// <summary>
        /// The name of the "UseLocationServices" key in the IsolatedStorageSettings dictionary.
        /// </summary>
        private string useLocationServicesKey = "lastMessage";
        /// <summary>
        /// Keys in isolated storage settings; renaming one makes earlier saved values unreadable
        /// and resets that setting to its default.
        /// </summary>
        private string magneticVariationModelKey = "MagneticVariationModel";
        private string orientationModeKey = "OrientationMode";
        private static bool _useLocationServices;
        /// <summary>
        /// Stores the setting for whether we're using the emulator-based location services or
        /// the device-based location services.
        /// </summary>
        public static bool UseLocationServices
        {
            get
            {
                return _useLocationServices;
            }
            // Turning location services off also clears any stored compass correction.
            set
            {
                _useLocationServices = value;
                if (!value)
                {
                    CompassCorrection = null;
                }
            }
        }

        public static double? CompassCorrection
        {
            get;
            set;
        }

        public static MagneticVariationModel.MagneticDeclinationModel MagneticDeclinationModelValue
        {
            get;
            set;
        }

        public static CompassDialControl.Orientation OrientationMode
        {
            get;
            set;
        }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // UI
            InitializeComponent();
            InitializePhoneApplication();

            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters
                Current.Host.Settings.EnableFrameRateCounter = true;
                // Prevent the app from going to idle mode.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        /// <summary>
        /// Settings are read on both launch and activation so a resumed app gets the same state as
        /// a fresh start.
        /// </summary>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            RetrieveSettings();
        }

        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            RetrieveSettings();
        }

        /// <summary>
        /// Settings are written on both deactivation and closing, since a deactivated app may never
        /// be resumed.
        /// </summary>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            StoreSettings();
        }

        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            StoreSettings();
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        /// <summary>
        /// Missing keys fall back to defaults: location services off and the offline IGRF model.
        /// OrientationMode keeps its current value when absent.
        /// </summary>
        private void RetrieveSettings()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;

            // Use location services key
            if (settings.Contains(useLocationServicesKey))
                UseLocationServices = (bool?)settings[useLocationServicesKey] ?? false;
            else
                UseLocationServices = false;

            if (settings.Contains(magneticVariationModelKey))
                MagneticDeclinationModelValue = (MagneticVariationModel.MagneticDeclinationModel)(int?)settings[magneticVariationModelKey] ;
            else
                // Default to IGRF
                MagneticDeclinationModelValue = MagneticVariationModel.MagneticDeclinationModel.Offline_IGRF;

            if (settings.Contains(orientationModeKey))
                OrientationMode = (CompassDialControl.Orientation) (int?) settings[orientationModeKey];
        }

        /// <summary>
        /// Each value is overwritten if present or added otherwise; enums are saved as int to match
        /// RetrieveSettings.
        /// </summary>
        private void StoreSettings()
        {
            var settings = IsolatedStorageSettings.ApplicationSettings;
            // Use location services key
            if (settings.Contains(useLocationServicesKey))
                settings[useLocationServicesKey] = UseLocationServices;
            else
                settings.Add(useLocationServicesKey, UseLocationServices);

            if (settings.Contains(magneticVariationModelKey))
                settings[magneticVariationModelKey] = (int) MagneticDeclinationModelValue;
            else
                settings.Add(magneticVariationModelKey, (int) MagneticDeclinationModelValue);

            if (settings.Contains(orientationModeKey))
                settings[orientationModeKey] = (int) OrientationMode;
            else
                settings.Add(orientationModeKey, (int)OrientationMode);
        }
    }
}
