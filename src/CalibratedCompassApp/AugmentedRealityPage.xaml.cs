/*
 * Shows the camera viewfinder with compass and elevation labels laid over it, so the labels stay
 * fixed on directions in the world as the phone turns. On navigation in, the page creates a
 * camera, hooks the hardware shutter key, starts the motion sensor at 50 readings a second and
 * builds the label set. Each reading is passed to the UI thread, where each label's fixed 3D point
 * is rotated by the device attitude and projected to screen coordinates. A bearing correction
 * taken from the application shifts label azimuths when they are built and adjusts the displayed
 * yaw, so labels are rebuilt whenever it changes. Pressing the shutter combines the preview frame
 * and the overlay into a JPEG saved to the media library, and leaving the page disposes the
 * camera, unhooks the keys and stops the sensor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Devices;
using System.IO;
using System.Windows.Media.Imaging;
using NewZealandTidesLibrary;
using Microsoft.Xna.Framework.Media; 
using Matrix = Microsoft.Xna.Framework.Matrix;
using Color = System.Windows.Media.Color;

namespace CalibratedCompassApp
{
    public partial class AugmentedRealityPage : PhoneApplicationPage
    {
        /// <summary>
        /// Distance of each label from the viewer in world units. It must lie between the near
        /// plane 1 and far plane 12 set in InitializeViewport, or SetProjection would hide the
        /// labels.
        /// </summary>
        private int WCSRadius = 10;
        /// <summary>
        /// Alpha of 200 out of 255, shared by the overlay colors, so the camera image shows through
        /// the labels.
        /// </summary>
        const byte alphaLevel = 200;
        private Motion motion;
        private PhotoCamera camera;
        /// <summary>
        /// Projected items on LayoutRoot that are repositioned on each motion reading; it is
        /// cleared and refilled along with the matching LayoutRoot children.
        /// </summary>
        private List<ProjectedUiElement> elements;

        /// <summary>
        /// Keeps its default zero width until InitializeViewport runs; CurrentValueChanged uses
        /// that zero width to trigger the first initialisation.
        /// </summary>
        private Viewport viewport;
        private Matrix projection;
        private Matrix view;
        /// <summary>
        /// Degrees added to label azimuths and subtracted from the displayed yaw; null means
        /// bearings are used uncorrected.
        /// </summary>
        private double? compassCorrection;

        #region Colors

        static Color transparentWhite = Color.FromArgb(alphaLevel, 255, 255, 255);
        static Color transparentRed = Color.FromArgb(alphaLevel, 255, 0, 0);
        static Color transparentYellow = Color.FromArgb(alphaLevel, 255, 255, 0);
        static Color transparentOrange = Color.FromArgb(alphaLevel, 255, 165, 0);
        static Color transparentPurple = Color.FromArgb(alphaLevel, 128, 0, 128);
        static Color transparentGreen = Color.FromArgb(alphaLevel, 0, 255, 0);

        static Color sunRiseColor = Color.FromArgb(alphaLevel, 90, 138, 181);
        static Color sunSetColor = Color.FromArgb(alphaLevel, 137, 90, 181);
        static Color sunNoonColor = Color.FromArgb(alphaLevel, 7, 7, 255);
        #endregion

        public AugmentedRealityPage()
        {
            InitializeComponent();
            this.elements = new List<ProjectedUiElement>();
            SetCompassCorrection();
            // The viewport, up vector and preview rotation all depend on orientation, so they are
            // rebuilt on every change.
            this.OrientationChanged += new EventHandler<OrientationChangedEventArgs>(AugmentedRealityPage_OrientationChanged);
        }

        void AugmentedRealityPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            this.InitializeViewport();
        }

        public void InitializeViewport()
        {
            // Sized from the page's laid-out size, so it gives a usable viewport only after
            // layout, when ActualWidth and ActualHeight are non-zero.
            this.viewport = new Viewport(0, 0, (int)this.ActualWidth, (int)this.ActualHeight);

            float aspectRatio = this.viewport.AspectRatio;
            // Field of view of 1 radian (about 57°), with near and far planes at 1 and 12 on
            // either side of the label radius of 10.
            this.projection = Matrix.CreatePerspectiveFieldOfView(1.0f, aspectRatio, 1.0f, 12.0f);
            Vector3 up = Vector3.Up;
            // Turns the camera's up vector to match how the device is held, so labels stay upright
            // on screen; any other orientation keeps Vector3.Up.
            switch (this.Orientation)
            {
                case PageOrientation.LandscapeLeft:
                    up = Vector3.Right;
                    break;
                case PageOrientation.LandscapeRight:
                    up = Vector3.Left;
                    break;
                case PageOrientation.PortraitUp:
                    up = Vector3.Up;
                    break;
                case PageOrientation.PortraitDown:
                    up = Vector3.Down;
                    break;
                default:
                    break;
            }
            // Camera sits one unit along +Z looking at the origin; labels are rotated by the
            // device attitude and then projected through this view.
            this.view = Matrix.CreateLookAt(Vector3.UnitZ, Vector3.Zero, up);
            // Hides the centre azimuth/elevation readout, so CurrentValueChanged skips updating it
            // until it is shown again.
            this.spLocation.Visibility = Visibility.Collapsed;
            // Rotates the viewfinder image about its centre to match the page: 180° for
            // LandscapeRight, 90° for PortraitUp, 270° for PortraitDown and none otherwise.
            if (this.Orientation == PageOrientation.LandscapeRight)
            {
                this.viewfinderBrush.RelativeTransform =
                    new CompositeTransform() { CenterX = 0.5, CenterY = 0.5, Rotation = 180 };
            }
            else if (this.Orientation == PageOrientation.PortraitUp)
            {
                this.viewfinderBrush.RelativeTransform =
                    new CompositeTransform() { CenterX = 0.5, CenterY = 0.5, Rotation = 90 };
            }
            else if (this.Orientation == PageOrientation.PortraitDown)
            {
                this.viewfinderBrush.RelativeTransform =
                    new CompositeTransform() { CenterX = 0.5, CenterY = 0.5, Rotation = 270 };
            }
            else
            {
                this.viewfinderBrush.RelativeTransform =
                    new CompositeTransform() { CenterX = 0.5, CenterY = 0.5, Rotation = 0 };
            }
        }

        public void ResetCamera()
        {
            // A new camera is needed on each visit because OnNavigatedFrom disposes the previous
            // one.
            this.camera = new PhotoCamera();
            this.viewfinderBrush.SetSource(this.camera);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            SetCompassCorrection();
            // Clears only the tracked list; the old label controls still on LayoutRoot are removed
            // later by addSignPosts.
            this.elements.Clear();
            ResetCamera();

            // Subscribed before the Motion support check, so the unsubscriptions in
            // OnNavigatedFrom always match them.
            CameraButtons.ShutterKeyHalfPressed += CameraButtons_ShutterKeyHalfPressed;
            CameraButtons.ShutterKeyPressed += CameraButtons_ShutterKeyPressed;
            CameraButtons.ShutterKeyReleased += CameraButtons_ShutterKeyReleased;

            // Without motion support the method returns early: no labels are built and
            // base.OnNavigatedTo is not called.
            if (!Motion.IsSupported)
            {
                MessageBox.Show(@"The Motion API is not supported on this device.");
                return;
            }

            // The sensor and its handler are created once and reused on later visits, so the
            // handler is never attached twice.
            if (this.motion == null)
            {
                this.motion = new Motion();
                // 1000 / 50 = 20 ms between readings, which is 50 updates a second.
                this.motion.TimeBetweenUpdates = TimeSpan.FromMilliseconds(1000 / 50);
                this.motion.CurrentValueChanged += new EventHandler<SensorReadingEventArgs<MotionReading>>(motion_CurrentValueChanged);
            }

            try
            {
                this.motion.Start();

                // Inside the try, so if Start throws, no labels are built and only the error
                // message appears.
                addSignPosts();
            }
            catch (Exception)
            {
                MessageBox.Show(@"Unable to start the Motion API.");
            }

            base.OnNavigatedTo(e);
        }

        private void SetCompassCorrection()
        {
            // The application bar is shown only when location services are in use; otherwise it is
            // hidden and no correction is applied.
            if (App.UseLocationServices)
            {
                if (App.CompassCorrection != null)
                {
                    // Stored as 360 minus the application value. For a value of 20,
                    // compassCorrection is 340, and BearingCorrection turns a bearing of 30 into
                    // (30 + 340) % 360 = 10, which is 20 less.
                    compassCorrection = 360 - App.CompassCorrection.Value;
                }
                else
                {
                    compassCorrection = null;
                }
                ApplicationBar.IsVisible = true;
            }
            else
            {
                ApplicationBar.IsVisible = false;
                compassCorrection = null;
            }

        }

        /// <summary>
        /// A half press focuses and pauses the sensor, which freezes the labels while focusing. Any
        /// exception, including one from a null motion, is swallowed.
        /// </summary>
        private void CameraButtons_ShutterKeyHalfPressed(object sender, EventArgs e)
        {
            if (camera != null)
            {
                try
                {
                    camera.Focus();
                    this.motion.Stop();
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Release cancels focus and resumes the sensor that the half press paused.
        /// </summary>
        private void CameraButtons_ShutterKeyReleased(object sender, EventArgs e)
        {
            if (camera != null)
            {
                camera.CancelFocus();
                if (this.motion != null)
                {
                    this.motion.Start();
                }
            }
        }

        /// <summary>
        /// A full press saves the whole LayoutRoot. A failure is reported through the dispatcher
        /// with the exception's message.
        /// </summary>
        private void CameraButtons_ShutterKeyPressed(object sender, EventArgs e)
        {
            if (camera != null)
            {
                try
                {
                    SaveToMediaLibrary(this.LayoutRoot, "Compass");
                }
                catch (Exception ex)
                {
                    this.Dispatcher.BeginInvoke(() =>
                        {
                            MessageBox.Show(ex.Message);
                        }
                    );
                    
                }
            }
        }

        /// <summary>
        /// Saves element to media library with the provided title
        /// </summary>
        public void SaveToMediaLibrary(FrameworkElement element, string title)
        {
            // Any failure in capture, compositing, encoding or saving falls to the catch, which
            // shows one generic message.
            try
            {
                // Retrieve the camera preview data.
                var buffer = GetPreviewBuffer();

                // Create a bitmap and copy the camera preview data to its Pixels member.
                var previewBitmap = new WriteableBitmap((int)camera.PreviewResolution.Width, (int)camera.PreviewResolution.Height);
                // The buffer holds one ARGB32 int per pixel, width * height of them, which matches
                // the length of Pixels for a bitmap at the preview resolution.
                buffer.CopyTo(previewBitmap.Pixels, 0);
                previewBitmap.Invalidate();

                // Renders the element, with all label controls on it, into a bitmap of its own
                // size.
                var overlay = new WriteableBitmap(element, null);
                WriteableBitmap bmp = new WriteableBitmap(overlay.PixelWidth, overlay.PixelHeight);
                
                // The output takes the overlay's size and starts black. The preview is stretched
                // from its full resolution over that whole area, then the overlay is drawn on top
                // so the labels cover the photo.
                bmp.Clear(Colors.Black);
                bmp.Blit(new Rect(0, 0, overlay.PixelWidth, overlay.PixelHeight), previewBitmap, new Rect(0, 0, previewBitmap.PixelWidth, previewBitmap.PixelHeight));
                bmp.Blit(new Rect(0, 0, overlay.PixelWidth, overlay.PixelHeight), overlay, new Rect(0, 0, overlay.PixelWidth, overlay.PixelHeight));

                var stream = new MemoryStream();
                // Encoded at the element's actual size with quality 100. The stream is rewound
                // because SavePicture reads from the current position, which is at the end after
                // writing.
                bmp.SaveJpeg(stream, (int) element.ActualWidth, (int) element.ActualHeight, 0, 100);
                stream.Seek(0, SeekOrigin.Begin);

                var library = new MediaLibrary();
                // For the title "Compass" the picture is saved as "Compass.jpg".
                var filename = title + ".jpg";
                library.SavePicture(filename, stream);

                MessageBox.Show(title + @".jpg saving to your media library. Please wait a moment for this operation to complete.", "Screen Saved", MessageBoxButton.OK);
                // After a save, the page navigates back when the frame has history.
                if ((Application.Current.RootVisual as PhoneApplicationFrame).CanGoBack)
                {
                    (Application.Current.RootVisual as PhoneApplicationFrame).GoBack();
                }
            }
            catch
            {
                MessageBox.Show(@"There was an error. Please disconnect your phone from the computer before saving.", "Cannot save", MessageBoxButton.OK);
            }
        }

        private int[] GetPreviewBuffer()
        {
            // Retrieve camera preview data.
            var width = (int)camera.PreviewResolution.Width;
            var height = (int)camera.PreviewResolution.Height;

            // One int per pixel; for example, a 640 x 480 preview gives 307,200 entries.
            var previewBuffer = new int[width * height];
            camera.GetPreviewBufferArgb32(previewBuffer);

            return previewBuffer;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Disposed here and recreated in OnNavigatedTo through ResetCamera.
            camera.Dispose();

            CameraButtons.ShutterKeyHalfPressed -= CameraButtons_ShutterKeyHalfPressed;
            CameraButtons.ShutterKeyPressed -= CameraButtons_ShutterKeyPressed;
            CameraButtons.ShutterKeyReleased -= CameraButtons_ShutterKeyReleased;

            // Stopped but kept, so OnNavigatedTo can restart the same instance.
            if (this.motion != null)
            {
                this.motion.Stop();
            }
        }

        void motion_CurrentValueChanged(object sender, SensorReadingEventArgs<MotionReading> e)
        {
            // The handler updates controls, so each reading is passed to the UI thread through the
            // dispatcher rather than handled here.
            this.Dispatcher.BeginInvoke(() => CurrentValueChanged(e.SensorReading));
            // Sets idle detection to Disabled and then back to Enabled on every reading, which
            // leaves it Enabled.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        private void CurrentValueChanged(MotionReading reading)
        {
            // If no orientation change has built the viewport yet, the first reading after the
            // page appears does so.
            if (this.viewport.Width == 0)
            {
                InitializeViewport();
            }
            if (this.spLocation.Visibility == Visibility.Visible)
            {
                // Yaw is converted to degrees and the correction is removed. Because % keeps the
                // sign of the difference, the shown azimuth lies between -360 and 360; for
                // example, a yaw of 350 with a correction of 340 shows 10.
                var yaw = BearingCorrectionAzimuth( (MathHelper.ToDegrees(reading.Attitude.Yaw)));
                var pitch = MathHelper.ToDegrees(reading.Attitude.Pitch);
                this.lblCenterElevation.Text = string.Format("El:{0:0.00}°", pitch);
                this.lblCenterAzimuth.Text = string.Format("Az:{0:0.00}°", yaw);
            }
            
            // Rotates a quarter turn about X and then applies the device attitude. Matrix products
            // do not commute, so swapping the factors would give a different orientation.
            var rotationMatrix = Matrix.CreateRotationX(MathHelper.PiOver2) * reading.Attitude.RotationMatrix;

            foreach (ProjectedUiElement element in this.elements)
            {
                // The world matrix moves the origin to the label's fixed point, so projecting
                // Vector3.Zero through world times rotation gives the label's screen position. The
                // depth in Z is within [0, 1] only between the near and far planes.
                Matrix world = Matrix.CreateWorld(element.Point, Vector3.UnitZ, Vector3.UnitX);
                Vector3 projected = this.viewport.Project(Vector3.Zero,
                    this.projection, this.view, world * rotationMatrix);

                // SetProjection hides labels whose depth falls outside [0, 1], such as points
                // behind the viewer.
                element.SetProjection(projected);
            }
        }

        private void addSignPosts()
        {
            // remove any signs already added
            for (var index = this.LayoutRoot.Children.Count - 1; index >= 0; index--)
            {
                // Removes each Border or Grid child of LayoutRoot, which includes every
                // ProjectedUiElement since it derives from Grid. Walking backwards keeps a removal
                // from shifting indexes not yet visited.
                if ((this.LayoutRoot.Children[index] is Border) || (this.LayoutRoot.Children[index] is Grid))
                {
                    this.LayoutRoot.Children.RemoveAt(index);
                }
            }
            this.elements.Clear();

            // Sixteen horizon points 22.5° apart. Level 0 marks the four cardinals, 1 the
            // intercardinals and 2 the rest, which sets their size and stacking order.
            this.AddCardinalPointLabel(this.Projected(0), "N", 0, false);
            this.AddCardinalPointLabel(this.Projected(22.5), "NNE", 2, false);
            this.AddCardinalPointLabel(this.Projected(45), "NE", 1, false);
            this.AddCardinalPointLabel(this.Projected(67.5), "ENE", 2, false);
            this.AddCardinalPointLabel(this.Projected(90), "E", 0, false);
            this.AddCardinalPointLabel(this.Projected(112.5), "ESE", 2, false);
            this.AddCardinalPointLabel(this.Projected(135), "SE", 1, false);
            this.AddCardinalPointLabel(this.Projected(157.5), "SSE", 2, false);
            this.AddCardinalPointLabel(this.Projected(180), "S", 0, false);
            this.AddCardinalPointLabel(this.Projected(202.5), "SSW", 2, false);
            this.AddCardinalPointLabel(this.Projected(225), "SW", 1, false);
            this.AddCardinalPointLabel(this.Projected(247.5), "WSW", 2, false);
            this.AddCardinalPointLabel(this.Projected(270), "W", 0, false);
            this.AddCardinalPointLabel(this.Projected(292.5), "WNW", 2, false);
            this.AddCardinalPointLabel(this.Projected(315), "NW", 1, false);
            this.AddCardinalPointLabel(this.Projected(337.5), "NNW", 2, false);

            // only label azimuth heights in 15° increments from -75° to 75°
            for (var i = -75; i < 90; i += 15)
            {
                // i runs -75, -60, … 75. Skipping 0 avoids duplicating the horizon labels, which
                // leaves 10 heights on each of four bearings, 40 labels in all.
                if (i != 0)
                {
                    this.AddCardinalPointLabel(this.Projected(0, i), "N " + i, 1, true);
                    this.AddCardinalPointLabel(this.Projected(90, i), "E " + i, 1, true);
                    this.AddCardinalPointLabel(this.Projected(180, i), "S " + i, 1, true);
                    this.AddCardinalPointLabel(this.Projected(270, i), "W " + i, 1, true);
                }
            }

            // With the 16 horizon points and 40 elevation labels, zenith and nadir bring the total
            // to 58 tracked elements.
            var zenith = this.Projected(0, 90);
            AddLabel(zenith, "Zenith", true);

            var nadir = this.Projected(0, -90);
            AddLabel(nadir, "Nadir", true);

        }

        /// <summary>
        /// Links two projected elements with a line at z-index 4, tracked like other elements so it
        /// is updated on each reading.
        /// </summary>
        private void AddSolarPathLine(ProjectedUiElement previousElement, ProjectedUiElement element)
        {
            var line = new ProjectedLineUiElement(previousElement, element);
            line.ZIndex = 4;
            this.LayoutRoot.Children.Add(line);
            this.elements.Add(line);
        }

        /// <summary>
        /// Adds the correction and wraps modulo 360; with a correction of 340, a bearing of 30
        /// becomes 10.
        /// </summary>
        private float BearingCorrection(float bearing)
        {
            if (compassCorrection != null)
            {
                return (bearing + (float)compassCorrection.Value) % 360f;
            }
            return bearing;
        }

        /// <summary>
        /// Does the reverse of BearingCorrection for the displayed yaw: it subtracts the correction
        /// before wrapping.
        /// </summary>
        private float BearingCorrectionAzimuth(float bearing)
        {
            if (compassCorrection != null)
            {
                return (bearing - (float)compassCorrection.Value) % 360f;
            }
            return bearing;
        }

        /// <summary>
        /// Same rule as the float overload; Projected uses this one for every label position.
        /// </summary>
        private double BearingCorrection(double bearing)
        {
            if (compassCorrection != null)
            {
                return (bearing + compassCorrection.Value) % 360;
            }
            return bearing;
        }

        /// <summary>
        /// Wraps a text label in a border inside a ProjectedUiElement. Elevation labels share one
        /// green, top-ruled style; otherwise level 0, 1 or 2 gives decreasing size and z-order, and
        /// any other level keeps the default text style.
        /// </summary>
        private void AddCardinalPointLabel(Vector3 position, string name, int level, bool isElevation)
        {
            var element = new ProjectedUiElement(position);

            var textBlockBorder = new Border();
            element.Children.Add(textBlockBorder);

            textBlockBorder.HorizontalAlignment = HorizontalAlignment.Left;
            textBlockBorder.VerticalAlignment = VerticalAlignment.Top;

            var textBlock = new TextBlock();
            textBlock.Text = name;
            textBlockBorder.Child = textBlock;

            if (isElevation)
            {
                textBlock.FontSize = 18;
                textBlock.Foreground = new SolidColorBrush(transparentGreen);
                textBlockBorder.BorderThickness = new Thickness(0, 5, 0, 0);
                textBlockBorder.BorderBrush = new SolidColorBrush(transparentGreen);
                element.SetValue(Canvas.ZIndexProperty, 2);
                textBlockBorder.CornerRadius = new CornerRadius(2);
            }
            else
            {
                switch (level)
                {
                    case 0:
                        textBlock.Width = 70;
                        textBlock.TextAlignment = TextAlignment.Left;
                        textBlock.FontSize = 30;
                        textBlock.Foreground = new SolidColorBrush(transparentWhite);
                        textBlockBorder.Background = new SolidColorBrush(transparentRed);
                        element.SetValue(Canvas.ZIndexProperty, 4);
                        textBlockBorder.CornerRadius = new CornerRadius(15);
                        break;
                    case 1:
                        textBlock.Width = 60;
                        textBlock.TextAlignment = TextAlignment.Left;
                        textBlock.FontSize = 25;
                        textBlock.Foreground = new SolidColorBrush(transparentRed);
                        textBlockBorder.Background = new SolidColorBrush(transparentWhite);
                        element.SetValue(Canvas.ZIndexProperty, 3);
                        textBlockBorder.CornerRadius = new CornerRadius(2);
                        break;
                    case 2:
                        textBlock.Width = 50;
                        textBlock.TextAlignment = TextAlignment.Left;
                        textBlock.FontSize = 18;
                        textBlock.Foreground = new SolidColorBrush(transparentRed);
                        textBlockBorder.Background = new SolidColorBrush(transparentWhite);
                        element.SetValue(Canvas.ZIndexProperty, 2);
                        textBlockBorder.CornerRadius = new CornerRadius(2);
                        break;
                    default:
                        break;
                }
            }

            // Added both to the visual tree and to the tracked list; addSignPosts later removes it
            // from both.
            this.LayoutRoot.Children.Add(element);
            this.elements.Add(element);
        }

        /// <summary>
        /// Draws a 30 x 30 triangle marker at z-index 7, above the compass labels. For noon the
        /// triangle is turned 180° about its centre (15, 15).
        /// </summary>
        private void AddSunLabel(Vector3 position, string name, bool isNoon, Color foreColor)
        {
            var element = new ProjectedUiElement(position);
            element.HorizontalAlignment = HorizontalAlignment.Left;
            element.VerticalAlignment = VerticalAlignment.Top;
            element.Width = 30;

            element.SetValue(Canvas.ZIndexProperty, 7);

            var sun = new Microsoft.Expression.Shapes.RegularPolygon();
            sun.Height = 30;
            sun.Width = 30;
            sun.InnerRadius = 1;
            sun.PointCount = 3;
            sun.Stretch = Stretch.Fill;

            if (isNoon)
            {
                sun.RenderTransform = new RotateTransform() { Angle = 180, CenterX = 15, CenterY = 15 };
            }

            element.Children.Add(sun);

            sun.Fill = new SolidColorBrush(foreColor);

            this.LayoutRoot.Children.Add(element);
            this.elements.Add(element);
        }

        /// <summary>
        /// The sign style (red on white, z-index 2) is the one used for zenith and nadir. The other
        /// style matches the level 0 cardinals but stacks at z-index 10.
        /// </summary>
        private void AddLabel(Vector3 position, string name, bool isSign)
        {
            var element = new ProjectedUiElement(position);
            var textBlockBorder = new Border();
            element.Children.Add(textBlockBorder);

            var textBlock = new TextBlock();
            textBlock.Text = name;
            textBlockBorder.Child = textBlock;

            if (isSign)
            {
                textBlock.FontSize = 25;
                textBlock.Foreground = new SolidColorBrush(transparentRed);
                textBlockBorder.Background = new SolidColorBrush(transparentWhite);
                element.SetValue(Canvas.ZIndexProperty, 2);
                textBlockBorder.CornerRadius = new CornerRadius(2);
            }
            else
            {
                textBlock.FontSize = 30;
                textBlock.Foreground = new SolidColorBrush(transparentWhite);
                textBlockBorder.Background = new SolidColorBrush(transparentRed);
                element.SetValue(Canvas.ZIndexProperty, 10);
                textBlockBorder.CornerRadius = new CornerRadius(15);
            }

            this.LayoutRoot.Children.Add(element);
            this.elements.Add(element);
        }

        private Vector3 Projected(double azimuthInDegrees)
        {
            return Projected(azimuthInDegrees, 0);
        }

        /// <summary>
        /// The azimuth is corrected before conversion and the result is fixed for the element's
        /// lifetime, so a changed compassCorrection moves labels only after addSignPosts rebuilds
        /// them.
        /// </summary>
        private Vector3 Projected(double azimuthInDegrees, double elevationInDegrees)
        {
            var results = ARHelper.AngleToVector(BearingCorrection(azimuthInDegrees), elevationInDegrees, this.WCSRadius);
            return new Vector3(results.x, results.y, results.z);
        }

        /// <summary>
        /// Reloads the correction from the application and rebuilds the labels at the corrected
        /// bearings.
        /// </summary>
        private void ApplicationBarIconButtonTrueNorth_Click(object sender, EventArgs e)
        {
            SetCompassCorrection();
            addSignPosts();
        }

        /// <summary>
        /// Drops the correction, so labels sit at uncorrected bearings until true north is chosen
        /// again or the page is entered again.
        /// </summary>
        private void ApplicationBarIconButtonMagnetic_Click(object sender, EventArgs e)
        {
            compassCorrection = null;
            addSignPosts();
        }
    }
}
