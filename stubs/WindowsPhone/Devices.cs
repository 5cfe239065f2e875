// Stand-in of the phone's devices: compass, motion, location, camera and camera keys. Readings
// come from the host's commands (compass, aim, position, shutter) to every started sensor.
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;

namespace Microsoft.Devices.Sensors
{
    public interface ISensorReading
    {
        DateTimeOffset Timestamp { get; }
    }

    public class SensorReadingEventArgs<T> : EventArgs where T : ISensorReading
    {
        public T SensorReading { get; set; }
    }

    public class CalibrationEventArgs : EventArgs { }

    public abstract class SensorBase<T> : IDisposable where T : ISensorReading
    {
        internal static readonly List<SensorBase<T>> Started = new List<SensorBase<T>>();

        /// <summary>
        /// Kept but unused: readings arrive only when the host sends one, not at this interval as
        /// on the phone.
        /// </summary>
        public TimeSpan TimeBetweenUpdates { get; set; }
        public T CurrentValue { get; private set; }
        public bool IsDataValid { get; private set; }
        public event EventHandler<SensorReadingEventArgs<T>> CurrentValueChanged;

        public void Start()
        {
            if (!Started.Contains(this))
            {
                Started.Add(this);
            }
        }

        public void Stop() { Started.Remove(this); }

        public void Dispose() { this.Stop(); }

        /// <summary>A reading to every started sensor of this kind.</summary>
        internal static void Send(T reading)
        {
            foreach (var sensor in Started.ToArray())
            {
                sensor.CurrentValue = reading;
                sensor.IsDataValid = true;
                // Raised at once on the host's own thread, unlike the phone, which raises it on a
                // background thread.
                sensor.CurrentValueChanged?.Invoke(sensor, new SensorReadingEventArgs<T> { SensorReading = reading });
            }
        }
    }

    public struct CompassReading : ISensorReading
    {
        public double HeadingAccuracy { get; internal set; }
        public double MagneticHeading { get; internal set; }
        public Vector3 MagnetometerReading { get; internal set; }
        public DateTimeOffset Timestamp { get; internal set; }
        public double TrueHeading { get; internal set; }
    }

    public sealed class Compass : SensorBase<CompassReading>
    {
        /// <summary>
        /// Always true, unlike the phone, which reports whether it has a compass.
        /// </summary>
        public static bool IsSupported { get { return true; } }
        public event EventHandler<CalibrationEventArgs> Calibrate;

        internal static void Send(double magneticHeading, double trueHeading, double accuracy)
        {
            // MagnetometerReading stays zero here, unlike the phone, which fills it with the
            // measured field.
            Send(new CompassReading
            {
                MagneticHeading = magneticHeading,
                TrueHeading = trueHeading,
                HeadingAccuracy = accuracy,
                Timestamp = DateTimeOffset.Now,
            });
        }

        internal static void RequestCalibration()
        {
            foreach (Compass compass in Started.ToArray())
            {
                compass.Calibrate?.Invoke(compass, new CalibrationEventArgs());
            }
        }
    }

    public struct AttitudeReading
    {
        public float Yaw { get; internal set; }
        public float Pitch { get; internal set; }
        public float Roll { get; internal set; }
        public Matrix RotationMatrix { get; internal set; }
        public DateTimeOffset Timestamp { get; internal set; }
    }

    public struct MotionReading : ISensorReading
    {
        public AttitudeReading Attitude { get; internal set; }
        public DateTimeOffset Timestamp { get; internal set; }
    }

    public sealed class Motion : SensorBase<MotionReading>
    {
        /// <summary>
        /// Always true, unlike the phone, which reports whether it can give motion readings.
        /// </summary>
        public static bool IsSupported { get { return true; } }

        /// <summary>
        /// The phone held in the page's orientation with its back camera aimed at the azimuth
        /// (degrees from north) and elevation. RotationMatrix turns world vectors (X east, Y north,
        /// Z up) into device ones (X to the right edge, Y to the top, Z out of the screen).
        /// </summary>
        internal static void Aim(double azimuth, double elevation, PageOrientation orientation)
        {
            float a = MathHelper.ToRadians((float)azimuth), e = MathHelper.ToRadians((float)elevation);
            var camera = new Vector3(MathF.Sin(a) * MathF.Cos(e), MathF.Cos(a) * MathF.Cos(e), MathF.Sin(e));
            var up = new Vector3(-MathF.Sin(a) * MathF.Sin(e), -MathF.Cos(a) * MathF.Sin(e), MathF.Cos(e));
            var right = Vector3.Cross(camera, up);
            Vector3 x = right, y = up;
            switch (orientation)
            {
                case PageOrientation.PortraitDown: x = -right; y = -up; break;
                case PageOrientation.LandscapeLeft: x = up; y = -right; break;
                case PageOrientation.LandscapeRight: x = -up; y = right; break;
            }
            var z = -camera;
            var now = DateTimeOffset.Now;
            Send(new MotionReading
            {
                Timestamp = now,
                Attitude = new AttitudeReading
                {
                    Yaw = a,
                    Pitch = e,
                    Timestamp = now,
                    RotationMatrix = new Matrix(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0, 0, 0, 0, 1),
                },
            });
        }
    }
}

namespace Microsoft.Devices
{
    /// <summary>A 640x480 preview of colour bars stands in for the camera's picture.</summary>
    public class PhotoCamera : IDisposable
    {
        public Size PreviewResolution { get { return new Size(640, 480); } }

        public void GetPreviewBufferArgb32(int[] pixelData)
        {
            int[] bars = { unchecked((int)0xFFFFFFFF), unchecked((int)0xFFFFFF00), unchecked((int)0xFF00FFFF), unchecked((int)0xFF00FF00), unchecked((int)0xFFFF00FF), unchecked((int)0xFFFF0000), unchecked((int)0xFF0000FF), unchecked((int)0xFF000000) };
            for (int i = 0; i < pixelData.Length; i++)
            {
                pixelData[i] = bars[(i % 640) / 80];
            }
        }

        /// <summary>
        /// Does nothing, and no focus-completed event follows, unlike the phone's camera, which
        /// starts automatic focusing.
        /// </summary>
        public void Focus() { }

        public void CancelFocus() { }

        public void Dispose() { }
    }

    public static class CameraButtons
    {
        public static event EventHandler ShutterKeyHalfPressed;
        public static event EventHandler ShutterKeyPressed;
        public static event EventHandler ShutterKeyReleased;

        internal static void Press(string how)
        {
            var key = how == "half" ? ShutterKeyHalfPressed : how == "full" ? ShutterKeyPressed : how == "release" ? ShutterKeyReleased
                : throw new ArgumentException("shutter half|full|release");
            key?.Invoke(null, EventArgs.Empty);
        }

        internal static void Reset()
        {
            ShutterKeyHalfPressed = null;
            ShutterKeyPressed = null;
            ShutterKeyReleased = null;
        }
    }
}

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }
    public enum GeoPositionPermission { Unknown, Granted, Denied }

    public class GeoCoordinate
    {
        public GeoCoordinate() : this(double.NaN, double.NaN) { }
        public GeoCoordinate(double latitude, double longitude) : this(latitude, longitude, double.NaN) { }

        public GeoCoordinate(double latitude, double longitude, double altitude)
        {
            this.Latitude = latitude;
            this.Longitude = longitude;
            this.Altitude = altitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double HorizontalAccuracy { get; set; } = double.NaN;
        public bool IsUnknown { get { return double.IsNaN(this.Latitude) || double.IsNaN(this.Longitude); } }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T position)
        {
            this.Timestamp = timestamp;
            this.Location = position;
        }
        public DateTimeOffset Timestamp { get; }
        public T Location { get; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { this.Position = position; }
        public GeoPosition<T> Position { get; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { this.Status = status; }
        public GeoPositionStatus Status { get; }
    }

    /// <summary>Initializing on Start; Ready, then the fix, on the host's position.</summary>
    public class GeoCoordinateWatcher : IDisposable
    {
        internal static readonly List<GeoCoordinateWatcher> Started = new List<GeoCoordinateWatcher>();

        /// <summary>
        /// The accuracy argument is ignored.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }

        /// <summary>
        /// Stored but unused: every fix from the host is passed on however short the move, unlike
        /// the phone, which holds back changes smaller than this.
        /// </summary>
        public double MovementThreshold { get; set; }
        /// <summary>
        /// Always Granted here, unlike the phone, where location access can be denied.
        /// </summary>
        public GeoPositionPermission Permission { get { return GeoPositionPermission.Granted; } }
        public GeoPositionStatus Status { get; private set; } = GeoPositionStatus.NoData;
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start()
        {
            if (!Started.Contains(this))
            {
                Started.Add(this);
            }
            this.SetStatus(GeoPositionStatus.Initializing);
        }

        public void Stop() { Started.Remove(this); }

        public void Dispose() { this.Stop(); }

        private void SetStatus(GeoPositionStatus status)
        {
            if (this.Status != status)
            {
                this.Status = status;
                this.StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(status));
            }
        }

        internal static void Fix(GeoCoordinate location)
        {
            foreach (var watcher in Started.ToArray())
            {
                watcher.SetStatus(GeoPositionStatus.Ready);
                watcher.PositionChanged?.Invoke(watcher, new GeoPositionChangedEventArgs<GeoCoordinate>(new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, location)));
            }
        }
    }
}
