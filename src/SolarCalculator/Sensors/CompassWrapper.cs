/*
 * Wraps the device Compass so that each raw reading is repackaged as a MockCompassReading together
 * with TrueNorthCorrection. The result is re-raised through CurrentValueChanged with the wrapper
 * as sender. Calibrate, TimeBetweenUpdates, IsDataValid, Start and Stop go straight to the
 * underlying sensor.
 */
using System;
using Microsoft.Devices.Sensors;

namespace SolarCalculator.Sensors
{
    public class CompassWrapper
    {
        private double TrueNorthCorrection;
        private Compass compass;

        /// <summary>
        /// Subscribes to the sensor during construction, so readings are forwarded as soon as Start
        /// is called.
        /// </summary>
        protected CompassWrapper()
        {
            compass = new Compass();
            compass.CurrentValueChanged += compass_CurrentValueChanged;
        }

        void compass_CurrentValueChanged(object sender, SensorReadingEventArgs<CompassReading> e)
        {
            SensorReadingEventArgs<MockCompassReading> evt = new SensorReadingEventArgs<MockCompassReading>();
            evt.SensorReading = new MockCompassReading(e.SensorReading, TrueNorthCorrection);
            RaiseValueChangedEvent(sender, evt);
        }

        // public methods
        public static bool IsSupported { get { return Compass.IsSupported; } }

        /// <summary>
        /// Creates a new wrapper, and so a new Compass, on every call. It does not return a shared
        /// instance.
        /// </summary>
        internal static CompassWrapper Instance()
        {
            return new CompassWrapper();
        }

        public event EventHandler<CalibrationEventArgs> Calibrate
        {
            add
            {
                // Handlers are attached to the sensor itself, so they receive its sender, not this
                // wrapper.
                compass.Calibrate += value;
            }
            remove
            {
                compass.Calibrate -= value;
            }
        }

        public virtual TimeSpan TimeBetweenUpdates
        {
            get
            {
                return compass.TimeBetweenUpdates;
            }
            set
            {
                // On devices without a compass, the new interval is ignored.
                if (IsSupported)
                {
                    compass.TimeBetweenUpdates = value;
                }
            }
        }

        private CompassReading CurrentValue
        {
            get
            {
                return compass.CurrentValue;
            }
        }

        public bool IsDataValid { get { return compass.IsDataValid; } }

        public event EventHandler<SensorReadingEventArgs<MockCompassReading>> CurrentValueChanged;

        protected void RaiseValueChangedEvent(Object sender, SensorReadingEventArgs<MockCompassReading> e)
        {
            // The sender argument is not used; subscribers always get this wrapper as sender.
            if (CurrentValueChanged != null)
            {
                CurrentValueChanged(this, e);
            }
        }

        private void Dispose()
        {
            compass.Dispose();
        }

        public virtual void Start()
        {
            compass.Start();
        }

        public virtual void Stop()
        {
            compass.Stop();
        }
    }
}
