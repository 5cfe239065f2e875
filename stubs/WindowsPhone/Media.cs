// Stand-in of Silverlight's brushes, transforms and pictures that the app names. There is no
// renderer: rendering an element gives a transparent bitmap of its size. Clear and Blit stand in
// for WriteableBitmapEx (not served); SaveJpeg encodes through StbImageWriteSharp.
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using StbImageWriteSharp;

namespace System.Windows.Media
{
    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        internal int ToArgb() { return (this.A << 24) | (this.R << 16) | (this.G << 8) | this.B; }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { this.Source = familyName; }
        public string Source { get; }
    }

    public class Brush : DependencyObject
    {
        public Transform RelativeTransform { get; set; }
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { this.Color = color; }
        public Color Color { get; set; }
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; }
    }

    public class VideoBrush : Brush
    {
        public object Source { get; private set; }
        public void SetSource(Microsoft.Devices.PhotoCamera camera) { this.Source = camera; }
    }

    public class Transform : DependencyObject { }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class TranslateTransform : Transform
    {
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Rotation { get; set; }
    }

    public class ImageSource : DependencyObject { }

    /// <summary>Makes an image from a path among the app's content files; a missing file fails.</summary>
    public class ImageSourceConverter
    {
        public object ConvertFromString(string text)
        {
            var uri = new Uri(text, UriKind.Relative);
            Application.GetResourceStream(uri).Stream.Dispose();
            return new Imaging.BitmapImage { UriSource = uri };
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public class BitmapImage : BitmapSource
    {
        public Uri UriSource { get; set; }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            this.PixelWidth = pixelWidth;
            this.PixelHeight = pixelHeight;
            this.Pixels = new int[pixelWidth * pixelHeight];
        }

        /// <summary>There is no renderer: the element renders as a transparent bitmap of its size.</summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this((int)((FrameworkElement)element).ActualWidth, (int)((FrameworkElement)element).ActualHeight)
        {
        }

        public int[] Pixels { get; }

        /// <summary>
        /// Does nothing, unlike Silverlight, where Invalidate makes the bitmap redraw from its
        /// changed Pixels; here nothing ever draws.
        /// </summary>
        public void Invalidate() { }
    }

    public static class WriteableBitmapExtensions
    {
        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            // Fills with the color as given, not premultiplied by its alpha as WriteableBitmapEx
            // does for Silverlight's premultiplied pixels.
            Array.Fill(bmp.Pixels, color.ToArgb());
        }

        /// <summary>Copies the source rectangle, scaled to the destination rectangle, blending by its alpha.</summary>
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect)
        {
            // Nothing clips the rectangles, where WriteableBitmapEx clips them to the bitmaps: a
            // rectangle past either bitmap's edge reads or writes the wrong pixel or throws
            // IndexOutOfRangeException.
            for (int y = (int)destRect.Y; y < (int)(destRect.Y + destRect.Height); y++)
            {
                for (int x = (int)destRect.X; x < (int)(destRect.X + destRect.Width); x++)
                {
                    int sx = (int)(sourceRect.X + (x - destRect.X) * sourceRect.Width / destRect.Width);
                    int sy = (int)(sourceRect.Y + (y - destRect.Y) * sourceRect.Height / destRect.Height);
                    int s = source.Pixels[sy * source.PixelWidth + sx];
                    int d = bmp.Pixels[y * bmp.PixelWidth + x];
                    int a = (s >> 24) & 255;
                    // Every blended pixel comes out opaque. For example, a red source pixel at
                    // alpha 128 over black gives red (255*128 + 0*127)/255 = 128.
                    int blended = 255 << 24;
                    for (int shift = 0; shift < 24; shift += 8)
                    {
                        int c = ((((s >> shift) & 255) * a) + (((d >> shift) & 255) * (255 - a))) / 255;
                        blended |= c << shift;
                    }
                    bmp.Pixels[y * bmp.PixelWidth + x] = blended;
                }
            }
        }
    }

    public static class Extensions
    {
        /// <summary>Encodes the bitmap, scaled to the target size, as a JPEG.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            var rgb = new byte[targetWidth * targetHeight * 3];
            for (int y = 0; y < targetHeight; y++)
            {
                for (int x = 0; x < targetWidth; x++)
                {
                    int p = bitmap.Pixels[(y * bitmap.PixelHeight / targetHeight) * bitmap.PixelWidth + (x * bitmap.PixelWidth / targetWidth)];
                    int i = (y * targetWidth + x) * 3;
                    rgb[i] = (byte)(p >> 16);
                    rgb[i + 1] = (byte)(p >> 8);
                    rgb[i + 2] = (byte)p;
                }
            }
            new ImageWriter().WriteJpg(rgb, targetWidth, targetHeight, ColorComponents.RedGreenBlue, targetStream, quality);
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public static class MediaLibraryExtensions
    {
        /// <summary>The phone's picture library is the folder MediaLibrary/ in the working folder.</summary>
        public static void SavePicture(this MediaLibrary library, string name, Stream source)
        {
            // Returns nothing, where XNA's SavePicture returns the saved Picture, and a second
            // save under the same name overwrites the file.
            Directory.CreateDirectory("MediaLibrary");
            var path = Path.Combine("MediaLibrary", name);
            using (var file = File.Create(path))
            {
                source.CopyTo(file);
            }
            Console.WriteLine("MediaLibrary: saved " + Path.GetFullPath(path));
        }
    }
}
