// Stand-in of the Silverlight core types (System.Windows) that the app names; no layout engine and
// no renderer: elements are plain objects in a tree that the host prints.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public struct Size
    {
        public Size(double width, double height) : this() { this.Width = width; this.Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// Accepts a negative width or height, where Silverlight's Rect throws ArgumentException.
        /// </summary>
        public Rect(double x, double y, double width, double height) : this()
        {
            this.X = x; this.Y = y; this.Width = width; this.Height = height;
        }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) : this()
        {
            this.Left = left; this.Top = top; this.Right = right; this.Bottom = bottom;
        }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public struct CornerRadius
    {
        /// <summary>
        /// Keeps one radius for all corners, where Silverlight's CornerRadius has TopLeft,
        /// TopRight, BottomRight and BottomLeft.
        /// </summary>
        public CornerRadius(double uniformRadius) : this() { this.Radius = uniformRadius; }
        public double Radius { get; set; }
    }

    public class Style { }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            this.ExceptionObject = ex;
            this.Handled = handled;
        }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class DependencyProperty
    {
        internal DependencyProperty(object defaultValue) { this.DefaultValue = defaultValue; }
        internal object DefaultValue { get; }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }
        public object GetValue(DependencyProperty dp) { return this.values.TryGetValue(dp, out var v) ? v : dp.DefaultValue; }
        /// <summary>
        /// Stores any value, with none of the type checks or change callbacks of Silverlight's
        /// property system.
        /// </summary>
        public void SetValue(DependencyProperty dp, object value) { this.values[dp] = value; }
    }

    public class UIElement : DependencyObject
    {
        internal UIElement VisualParent;
        public Visibility Visibility { get; set; }
        public Transform RenderTransform { get; set; }
        public event EventHandler<System.Windows.Input.GestureEventArgs> Tap;

        /// <summary>Without layout, an element's rendered size is its own Width and Height, or 0.</summary>
        public Size RenderSize
        {
            get
            {
                var fe = this as FrameworkElement;
                return fe == null ? new Size() : new Size(double.IsNaN(fe.Width) ? 0 : fe.Width, double.IsNaN(fe.Height) ? 0 : fe.Height);
            }
        }

        internal virtual IEnumerable<UIElement> VisualChildren { get { return Enumerable.Empty<UIElement>(); } }

        internal void RaiseTap() { this.Tap?.Invoke(this, new System.Windows.Input.GestureEventArgs()); }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        internal Dictionary<string, object> NameScope;
        internal readonly List<BindingExpression> Bindings = new List<BindingExpression>();

        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Style Style { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public DependencyObject Parent { get { return this.VisualParent; } }
        public event RoutedEventHandler Loaded;

        /// <summary>An element's own Width, else its parent's.</summary>
        public virtual double ActualWidth
        {
            get { return !double.IsNaN(this.Width) ? this.Width : (this.VisualParent as FrameworkElement)?.ActualWidth ?? 0; }
        }

        public virtual double ActualHeight
        {
            get { return !double.IsNaN(this.Height) ? this.Height : (this.VisualParent as FrameworkElement)?.ActualHeight ?? 0; }
        }

        public object DataContext
        {
            // Gives only this element's own value, so it is null where the value would be
            // inherited. Silverlight's DataContext reads the ancestors' value instead; here
            // InheritedDataContext is what walks up the tree.
            get { return this.dataContext; }
            set
            {
                this.dataContext = value;
                this.RefreshBindings();
            }
        }

        internal object InheritedDataContext
        {
            get
            {
                for (UIElement e = this; e != null; e = e.VisualParent)
                {
                    var fe = e as FrameworkElement;
                    if (fe != null && fe.dataContext != null)
                    {
                        return fe.dataContext;
                    }
                }
                return null;
            }
        }

        /// <summary>Looks the name up in the nearest XAML name scope, this element's or an ancestor's.</summary>
        public object FindName(string name)
        {
            for (UIElement e = this; e != null; e = e.VisualParent)
            {
                var scope = (e as FrameworkElement)?.NameScope;
                if (scope != null)
                {
                    return scope.TryGetValue(name, out var found) ? found : null;
                }
            }
            return null;
        }

        internal void RefreshBindings()
        {
            foreach (var binding in this.Bindings)
            {
                binding.Attach();
            }
            foreach (var child in this.VisualChildren.OfType<FrameworkElement>())
            {
                child.RefreshBindings();
            }
        }

        internal void RaiseLoaded() { this.Loaded?.Invoke(this, new RoutedEventArgs()); }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            // Only these theme resources exist, fixed to the dark theme. Any other theme key is
            // missing, where the phone supplies the whole theme set.
            this.Resources = new ResourceDictionary
            {
                { "PhoneLightThemeVisibility", Visibility.Collapsed },
                { "PhoneChromeBrush", new SolidColorBrush(Color.FromArgb(255, 31, 31, 31)) },
                { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) },
                { "PhoneFontFamilyNormal", new FontFamily("Segoe WP") },
                { "PhoneFontSizeNormal", 20.0 },
                { "PhoneTextNormalStyle", new Style() },
                { "PhoneTextTitle1Style", new Style() },
            };
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        /// <summary>A content file beside the app, by its relative path; a missing one fails.</summary>
        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var path = Path.Combine(AppContext.BaseDirectory, uriResource.OriginalString.TrimStart('/'));
            return new StreamResourceInfo(File.OpenRead(path), null);
        }

        internal void RaiseUnhandledException(Exception ex)
        {
            this.UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs(ex, false));
        }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }
    }

    /// <summary>
    /// Prints each box; an OK/Cancel box takes the host's answer, which stands until the host gives
    /// another (OK until then).
    /// </summary>
    public static class MessageBox
    {
        internal static MessageBoxResult Answer = MessageBoxResult.OK;

        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, string.Empty, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var answer = button == MessageBoxButton.OKCancel ? Answer : MessageBoxResult.OK;
            Console.WriteLine("MessageBox: {0}: {1} -> {2}", caption, messageBoxText, answer);
            return answer;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            this.Stream = stream;
            this.ContentType = contentType;
        }
        public Stream Stream { get; }
        public string ContentType { get; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
        {
            this.Content = content;
            this.Uri = uri;
        }
        public object Content { get; }
        public Uri Uri { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; set; }
    }

    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool CanGoBack { get { return this.frame.CanGoBack; } }
        public bool Navigate(Uri source) { return this.frame.Navigate(source); }
        public void GoBack() { this.frame.GoBack(); }
    }
}

namespace System.Windows.Threading
{
    /// <summary>
    /// The one UI thread is the host's: BeginInvoke queues work from any thread, and the host's
    /// wait runs queued work and the timers that fall due.
    /// </summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        internal static readonly Stopwatch Clock = Stopwatch.StartNew();
        private readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        /// <summary>
        /// Returns nothing, where Silverlight's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            lock (this.queue)
            {
                this.queue.Enqueue(a);
            }
        }

        internal void RunQueued()
        {
            while (true)
            {
                Action next;
                lock (this.queue)
                {
                    if (this.queue.Count == 0)
                    {
                        return;
                    }
                    next = this.queue.Dequeue();
                }
                next();
            }
        }

        internal void Wait(int milliseconds)
        {
            var end = Clock.Elapsed + TimeSpan.FromMilliseconds(milliseconds);
            do
            {
                this.RunQueued();
                foreach (var timer in this.Timers.ToArray())
                {
                    timer.TickIfDue();
                }
                Thread.Sleep(1);
            }
            while (Clock.Elapsed < end);
            this.RunQueued();
        }

        internal void Reset()
        {
            lock (this.queue)
            {
                this.queue.Clear();
            }
            this.Timers.Clear();
        }
    }

    public class DispatcherTimer
    {
        private TimeSpan due;
        public TimeSpan Interval { get; set; }
        public bool IsEnabled { get { return Dispatcher.Current.Timers.Contains(this); } }
        public event EventHandler Tick;

        public void Start()
        {
            this.due = Dispatcher.Clock.Elapsed + this.Interval;
            if (!this.IsEnabled)
            {
                Dispatcher.Current.Timers.Add(this);
            }
        }

        public void Stop() { Dispatcher.Current.Timers.Remove(this); }

        internal void TickIfDue()
        {
            if (this.IsEnabled && Dispatcher.Clock.Elapsed >= this.due)
            {
                this.due = Dispatcher.Clock.Elapsed + this.Interval;
                this.Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.ComponentModel
{
    public static class DesignerProperties
    {
        public static bool IsInDesignTool { get { return false; } }
    }
}

// Namespaces that the app's files import without naming a type of theirs.
namespace System.Windows.Ink { public class Stroke { } }
namespace System.Windows.Documents { public class Run { } }
namespace System.Windows.Media.Animation { public class Storyboard { } }
