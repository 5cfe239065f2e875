/*
 * Provides a simulated compass and the reading type that both simulated and real readings are
 * turned into. MockCompassWrapper raises a new reading on each timer tick, and each reading is a
 * random step away from the previous one. MockCompassReading holds the heading values, builds
 * itself from a real CompassReading, from explicit values or from a previous reading, and offers
 * static smoothing. MovingAverage either averages up to 30 stored readings around the circle or
 * low-pass smooths against the previous result, and LowPassFilter blends two readings. The static
 * MagneticDeclination field, when set, overrides the true heading in every reading built
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Devices.Sensors;

namespace SolarCalculator.Sensors
{
    /// <summary>
    /// Simulates the sensor with a DispatcherTimer. Start, Stop and TimeBetweenUpdates all act on
    /// that timer.
    /// </summary>
    class MockCompassWrapper : CompassWrapper
    {
        private DispatcherTimer timer;
        public MockCompassWrapper()
        {
            timer = new DispatcherTimer();
            // Default rate until TimeBetweenUpdates is set. The dial sets it to 20 ms.
            timer.Interval = TimeSpan.FromMilliseconds(30);
            timer.Tick += new EventHandler(this.timer_Tick);
        }

        /// <summary>
        /// Begins as the default struct, with every heading and the accuracy at zero, so the
        /// generated headings start near north.
        /// </summary>
        private MockCompassReading lastCompassReading = new MockCompassReading();

        private void timer_Tick(object sender, EventArgs e)
        {
            var args = new SensorReadingEventArgs<MockCompassReading>();

            // Each reading is built from the previous one, so the heading follows a random walk.
            this.lastCompassReading = new MockCompassReading(this.lastCompassReading);
            args.SensorReading = this.lastCompassReading;

            RaiseValueChangedEvent(this, args);
        }

        /// <summary>
        /// Shared by all readings. While it is null, SetTrueHeading leaves TrueHeading unchanged.
        /// </summary>
        public static double? MagneticDeclination = null;

        public override TimeSpan TimeBetweenUpdates
        {
            get
            {
                return this.timer.Interval;
            }
            set
            {
                this.timer.Interval = value;
            }
        }

        public override void Start()
        {
            this.timer.Start();
        }

        public override void Stop()
        {
            this.timer.Stop();
        }

        public bool IsEnabled {
            get
            {
                return this.timer.IsEnabled;
            }
        }
    }

    public struct MockCompassReading : ISensorReading
    {
       public double HeadingAccuracy { get; internal set; }

       public double MagneticHeading { get; internal set; }

       public Vector2 MagneticHeadingVector
       {
           get
           {
               // Math.Sin and Math.Cos take radians, and MagneticHeading is in degrees.
               return new Vector2(
                (float)Math.Sin(MathHelper.ToRadians((float)this.MagneticHeading)),
                (float)Math.Cos(MathHelper.ToRadians((float)this.MagneticHeading)));
           }
           internal set
           {
               double heading = Math.Atan(value.X / value.Y);
           }
       }

       public Vector3 MagnetometerReading { get; internal set; }

       public DateTimeOffset Timestamp { get; internal set; }

       public double TrueHeading { get; internal set; }

       public double MagneticDeclination { get; internal set; }
      
       /// <summary>
       /// Fixed accuracy and magnetometer values. TrueHeading keeps its zero default unless the
       /// static declination is set.
       /// </summary>
       public MockCompassReading(double magneticHeading)
           : this()
       {
           this.HeadingAccuracy = 5.0;
           this.MagneticHeading = magneticHeading;
           this.MagnetometerReading = new Vector3(5.0f, 4.0f, 3.0f);
           this.Timestamp = DateTime.Now;
           SetTrueHeading();
       }

       public MockCompassReading(double magneticHeading, double trueHeading, double headingAccuracy,
           Vector3 magnetometerReading, DateTimeOffset timeStamp, double magneticDeclination)
           : this()
       {
           this.HeadingAccuracy = headingAccuracy;
           this.MagneticHeading = magneticHeading;
           this.TrueHeading = trueHeading;
           this.MagnetometerReading = magnetometerReading;
           this.Timestamp = timeStamp;
           this.MagneticDeclination = magneticDeclination;
       }

       /// <summary>
       /// For example, magnetic 350 with declination 15 gives (350 + 15 + 360) % 360 = 5. The added
       /// 360 keeps the result non-negative for declinations above -360.
       /// </summary>
       private void SetTrueHeading()
       {
           if (MockCompassWrapper.MagneticDeclination.HasValue)
           {
               this.MagneticDeclination = MockCompassWrapper.MagneticDeclination.Value;
               this.TrueHeading = (this.MagneticHeading + MockCompassWrapper.MagneticDeclination.Value + 360) % 360;
           }
       }

       /// <summary>
       /// The declination is taken as true minus magnetic, for example 100 - 97 = 3. A static
       /// declination, when set, replaces both that value and the true heading.
       /// </summary>
       public MockCompassReading(CompassReading cr, double trueNorthCorrection)
           : this()
       {
           this.HeadingAccuracy = cr.HeadingAccuracy;
           this.MagneticHeading = cr.MagneticHeading;
           this.MagnetometerReading = cr.MagnetometerReading;
           this.Timestamp = cr.Timestamp;
           this.MagneticDeclination = cr.TrueHeading - cr.MagneticHeading;
           if (MockCompassWrapper.MagneticDeclination.HasValue)
           {
               SetTrueHeading();
           }
           else
           {
               this.TrueHeading = cr.TrueHeading;
           }
       }

       private static Random rnd = new Random();

       public MockCompassReading(MockCompassReading lastCompassReading) 
           : this()
       {
           // The sine of 5π times a random fraction lies between -1 and 1, so the step lies
           // between -0.9 and 1.1 degrees and drifts clockwise on average.
           var step = Math.Sin((Math.PI * 5.0) * rnd.NextDouble()) + 0.1;
           // The added 360 wraps a backward step past north, for example 0.2 - 0.5 becomes 359.7.
           this.MagneticHeading = (lastCompassReading.MagneticHeading + step + 360) % 360;
           this.SetTrueHeading();
           // Accuracy rises 0.1 per reading and wraps at 20, for example 19.95 becomes 0.05.
           this.HeadingAccuracy = (lastCompassReading.HeadingAccuracy + 0.1) % 20.0;
           // Because % binds tighter than +, only the random offset is reduced by 10. The sum is
           // then taken modulo 60.
           var x = (lastCompassReading.MagnetometerReading.X + (NextFloat(rnd) / 4.0f) % 10.0f)% 60.0f;
           var y = (lastCompassReading.MagnetometerReading.Y + (NextFloat(rnd) / 4.0f) % 10.0f) % 60.0f;
           var z = (lastCompassReading.MagnetometerReading.Z + (NextFloat(rnd) / 4.0f) % 10.0f) % 60.0f;
           this.MagnetometerReading = new Vector3(x, y, z);
           this.Timestamp = DateTime.Now;
       }

       /// <summary>
       /// One static history shared by every call to the three-argument overload through the
       /// two-argument one.
       /// </summary>
       private static List<MockCompassReading> lastCompassReadings = new List<MockCompassReading>();

       public static MockCompassReading? MovingAverage(
           MockCompassReading mockCompassReading, MockCompassReading? lastAverageReading)
       {
           return MockCompassReading.MovingAverage(lastCompassReadings, mockCompassReading, lastAverageReading);
       }

       /// <summary>
       /// Only the two headings are smoothed. Accuracy, magnetometer, timestamp and declination
       /// come from the new reading.
       /// </summary>
       private static MockCompassReading smooth(MockCompassReading oldCompassReading, MockCompassReading newCompassReading)
       {
           return new MockCompassReading(
               LowPassSmooth(oldCompassReading.MagneticHeading, newCompassReading.MagneticHeading),
               LowPassSmooth(oldCompassReading.TrueHeading, newCompassReading.TrueHeading),
               newCompassReading.HeadingAccuracy,
               newCompassReading.MagnetometerReading,
               newCompassReading.Timestamp,
               newCompassReading.MagneticDeclination
               );
       }

       /// <summary>
       /// Moves the old heading toward the new one. Gaps under 2° move 5%, for example old 100 and
       /// new 101 give 100.05. Short-way gaps over 30° jump straight to the new value. Other gaps
       /// move 15%, for example old 100 and new 120 give 103.
       /// </summary>
       private static double LowPassSmooth(double oldCompass, double newCompass)
       {
           double smoothSpeed = 0.15;
           double threshold = 30.0;
           var absDifference = Math.Abs(newCompass - oldCompass);
           // Short-way distance around the circle, for example 340 becomes 20.
           var absDifferenceReverse = absDifference < 180 ? absDifference : 360.0 - absDifference;
           if (absDifference < 2.0)
           {
               oldCompass += (0.05 * (newCompass - oldCompass));
           }
           else if (absDifference < 180)
           {
               if (absDifferenceReverse > threshold)
               {
                   oldCompass = newCompass;
               }
               else
               {
                   oldCompass += (smoothSpeed * (newCompass - oldCompass));
               }
           }
           else
           {
               // A gap of 180 or more means the short way crosses north. Old 350 and new 10 give
               // 353, and old 10 and new 350 give 7.
               if (absDifferenceReverse > threshold)
               {
                   oldCompass = newCompass;
               }
               else if (oldCompass > newCompass)
               {
                   oldCompass = (oldCompass + (smoothSpeed * ((360 + newCompass - oldCompass) % 360)) + 360) % 360;
               }
               else
               {
                   oldCompass = (oldCompass - (smoothSpeed * ((360 - newCompass + oldCompass) % 360)) + 360) % 360 ;
               }
           }
           return oldCompass;
       }

       /// <summary>
       /// With a previous average it only smooths and leaves the history alone. Otherwise it adds
       /// the reading, returns it unchanged if it is the only one, and averages the headings around
       /// the circle.
       /// </summary>
       public static MockCompassReading? MovingAverage(List<MockCompassReading> lastCompassReadings, 
           MockCompassReading mockCompassReading,
           MockCompassReading? lastAverageReading)
       {
           if (lastAverageReading != null)
           {
               return smooth(lastAverageReading.Value, mockCompassReading);
           }
           lastCompassReadings.Add(mockCompassReading);
           if (lastCompassReadings.Count == 1)
           {
               return mockCompassReading;
           }
           // The oldest entry is removed after the add, so the list holds at most 30 readings.
           if (lastCompassReadings.Count > 30)
           {
               lastCompassReadings.RemoveAt(0);
           }
           var magneticHeading = 0.0;
           var trueHeading = 0.0;
           // Each heading is summed as its signed difference from the newest one, so headings on
           // either side of north average to north rather than toward 180.
           foreach (var l in lastCompassReadings)
           {
               magneticHeading += Turn(mockCompassReading.MagneticHeading, l.MagneticHeading);
               trueHeading += Turn(mockCompassReading.TrueHeading, l.TrueHeading);
           }
           // For example, newest 350 and an older 10 give offsets of 0 and 20, averaging 10, so
           // the heading becomes (350 + 10 + 360) % 360 = 0.
           magneticHeading = (mockCompassReading.MagneticHeading + magneticHeading / lastCompassReadings.Count + 360.0) % 360.0;
           trueHeading = (mockCompassReading.TrueHeading + trueHeading / lastCompassReadings.Count + 360.0) % 360.0;
           return new MockCompassReading(
                magneticHeading,
                trueHeading,
                mockCompassReading.HeadingAccuracy,
                mockCompassReading.MagnetometerReading,
                mockCompassReading.Timestamp,
                mockCompassReading.MagneticDeclination
           );
       }

       /// <summary>
       /// With no previous reading, the new one is returned as it is. For example, new 10 and last
       /// 350 give Turn = -20, so the heading becomes 6.
       /// </summary>
       public static MockCompassReading? LowPassFilter(MockCompassReading? lastCompassReading, MockCompassReading mockCompassReading)
       {
           if (lastCompassReading == null)
           {
               return mockCompassReading;
           }
           // Each new heading moves a fifth of the way toward the last one, the short way across
           // north; the new reading's other values are kept.
           return new MockCompassReading(
               (mockCompassReading.MagneticHeading + 0.2 * Turn(mockCompassReading.MagneticHeading, lastCompassReading.Value.MagneticHeading) + 360.0) % 360.0,
               (mockCompassReading.TrueHeading + 0.2 * Turn(mockCompassReading.TrueHeading, lastCompassReading.Value.TrueHeading) + 360.0) % 360.0,
               mockCompassReading.HeadingAccuracy,
               mockCompassReading.MagnetometerReading,
               mockCompassReading.Timestamp,
               mockCompassReading.MagneticDeclination
               );
       }

       /// <summary>The signed turn from one heading to another the short way, -180 to 180 degrees.</summary>
       private static double Turn(double from, double to)
       {
           // The added 540 keeps the operand positive for headings from 0 to 360. For example,
           // from 350 to 10 gives 200 % 360 - 180 = 20.
           return (to - from + 540.0) % 360.0 - 180.0;
       }

       private static float NextFloat(Random random)
       {
           // The mantissa lies in [-1, 1) and is scaled by 2 to a power from -126 to 127, since
           // the upper bound of Next is exclusive, so magnitudes span most of the float range.
           double mantissa = (random.NextDouble() * 2.0) - 1.0;
           double exponent = Math.Pow(2.0, random.Next(-126, 128));
           return (float)(mantissa * exponent);
       }
    }
}
