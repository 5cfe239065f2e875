// Stand-in of the Windows Phone application model: frame and pages, the application service and
// bar, the launchers, the licence and the settings store. The host drives it (stubs/PhoneHost).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    [Flags]
    public enum PageOrientation
    {
        None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34
    }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { this.Orientation = orientation; }
        public PageOrientation Orientation { get; }
    }

    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public PageOrientation Orientation { get; set; } = PageOrientation.PortraitUp;
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public Microsoft.Phone.Shell.ApplicationBar ApplicationBar { get; set; }
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        internal Uri Source;

        private bool Landscape { get { return (this.Orientation & PageOrientation.Landscape) != 0; } }

        /// <summary>A page fills the 480x800 screen, turned with the page.</summary>
        public override double ActualWidth { get { return this.Landscape ? 800 : 480; } }

        public override double ActualHeight { get { return this.Landscape ? 480 : 800; } }

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }

        internal void NavigatedTo(NavigationEventArgs e) { this.OnNavigatedTo(e); }

        internal void NavigatedFrom(NavigationEventArgs e) { this.OnNavigatedFrom(e); }

        internal void Turn(PageOrientation orientation)
        {
            this.Orientation = orientation;
            this.OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(orientation));
        }
    }

    /// <summary>
    /// Creates the page whose XAML has the path navigated to and keeps a back stack. A navigation
    /// asked for during another one runs once that one has finished.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        private readonly Queue<Action> pending = new Queue<Action>();
        private bool navigating;

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack { get { return this.backStack.Count > 0; } }

        public bool Navigate(Uri source)
        {
            // The navigation runs inside this call, not later as in Silverlight. A missing XAML
            // file or class throws out of Navigate, NavigationFailed is never raised, and the
            // result is always true.
            this.Run(() =>
            {
                var assembly = Application.Current.GetType().Assembly;
                var className = (string)XamlLoader.Read(assembly, source.OriginalString.TrimStart('/')).Attribute(XamlLoader.X + "Class");
                var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(className, true));
                page.Source = source;
                this.Arrive(page, true);
            });
            return true;
        }

        public void GoBack()
        {
            this.Run(() => this.Arrive(this.backStack.Pop(), false));
        }

        private void Run(Action navigation)
        {
            this.pending.Enqueue(navigation);
            if (this.navigating)
            {
                return;
            }
            this.navigating = true;
            try
            {
                while (this.pending.Count > 0)
                {
                    this.pending.Dequeue()();
                }
            }
            finally
            {
                this.pending.Clear();
                this.navigating = false;
            }
        }

        private void Arrive(PhoneApplicationPage page, bool forward)
        {
            var args = new NavigationEventArgs(page, page.Source);
            if (this.Content is PhoneApplicationPage old)
            {
                old.NavigatedFrom(args);
                if (forward)
                {
                    this.backStack.Push(old);
                }
            }
            this.Content = page;
            page.NavigationService = new NavigationService(this);
            page.NavigatedTo(args);
            page.RaiseLoaded();
            this.Navigated?.Invoke(this, args);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    /// <summary>Raises the app's lifetime events; settings are written after Deactivated and Closing.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void Launch() { this.Launching?.Invoke(this, new LaunchingEventArgs()); }

        internal void Activate() { this.Activated?.Invoke(this, new ActivatedEventArgs()); }

        internal void Deactivate()
        {
            this.Deactivated?.Invoke(this, new DeactivatedEventArgs());
            System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Save();
        }

        internal void Close()
        {
            this.Closing?.Invoke(this, new ClosingEventArgs());
            System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Save();
        }
    }

    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void PerformClick() { this.Click?.Invoke(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    /// <summary>The launchers print what the phone would open.</summary>
    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { Console.WriteLine("WebBrowserTask: " + this.Uri); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public void Show() { Console.WriteLine("EmailComposeTask: to " + this.To + ", subject " + this.Subject); }
    }

    public class MarketplaceDetailTask
    {
        public void Show() { Console.WriteLine("MarketplaceDetailTask: this application"); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { Console.WriteLine("MarketplaceReviewTask: this application"); }
    }

    public class MarketplaceSearchTask
    {
        public string SearchTerms { get; set; }
        public void Show() { Console.WriteLine("MarketplaceSearchTask: " + this.SearchTerms); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The app is unpaid: a trial. Only a test's own call may set it otherwise.</summary>
    public class LicenseInformation
    {
        internal static bool Trial = true;
        public bool IsTrial() { return Trial; }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The app's settings, kept in IsolatedStorage/ApplicationSettings in the working folder: read
    /// on first use, written by Save (after Deactivated and Closing). Values keep their types.
    /// </summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FilePath = "IsolatedStorage/ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings();
                    if (File.Exists(FilePath))
                    {
                        foreach (var fields in File.ReadAllLines(FilePath).Select(l => l.Split('\t')))
                        {
                            applicationSettings[fields[0]] = Convert.ChangeType(fields[2], Type.GetType(fields[1], true), CultureInfo.InvariantCulture);
                        }
                    }
                }
                return applicationSettings;
            }
        }

        public bool Contains(string key) { return this.ContainsKey(key); }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            // Unlike the phone's settings, which serialize data-contract values, only values that
            // Convert turns to and from invariant text come back. A null value throws here, an
            // enum throws InvalidCastException when read back, a DateTime loses its fractions of a
            // second, and a tab or line break in a key or value breaks the file.
            File.WriteAllLines(FilePath, this.Select(p => p.Key + "\t" + p.Value.GetType().FullName + "\t" + Convert.ToString(p.Value, CultureInfo.InvariantCulture)));
        }

        /// <summary>A new start of the app reads the file again.</summary>
        internal static void Reset() { applicationSettings = null; }
    }
}
