// The host's driving code (stand-in of the phone itself): starts the app, passes it sensor
// readings, taps and keys, and prints the current page as text. The tests drive it as well.
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone
    {
        private PhoneApplicationFrame frame;

        public int ExitCode { get; private set; }

        public PhoneApplicationPage CurrentPage { get { return this.frame?.Content as PhoneApplicationPage; } }

        /// <summary>Runs one command; false once the host ends (the app closed, or an unhandled exception).</summary>
        public bool Run(string line)
        {
            var words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#", StringComparison.Ordinal))
            {
                return true;
            }
            try
            {
                return this.Execute(words[0], words.Skip(1).ToArray());
            }
            catch (HostException ex)
            {
                Console.WriteLine("error: " + ex.Message);
                return true;
            }
            catch (Exception ex)
            {
                Application.Current?.RaiseUnhandledException(ex);
                Console.WriteLine("Unhandled exception: " + ex);
                this.ExitCode = 1;
                return false;
            }
        }

        private bool Execute(string command, string[] args)
        {
            if (command != "launch" && command != "answer" && this.frame == null)
            {
                throw new HostException("the app is not running: launch it first");
            }
            switch (command)
            {
                case "launch": this.Launch(); break;
                case "answer": MessageBox.Answer = Arg(args, 0) == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK; break;
                case "show": this.Show(); break;
                case "tap": this.Find<UIElement>(Arg(args, 0)).RaiseTap(); break;
                case "click": this.Click(string.Join(" ", args)); break;
                case "check": this.Find<CheckBox>(Arg(args, 0)).IsChecked = Arg(args, 1) == "on"; break;
                case "select": this.Find<ListBox>(Arg(args, 0)).SelectedIndex = (int)Number(args, 1); break;
                case "compass": Compass.Send(Number(args, 0), Number(args, 1), Number(args, 2)); break;
                case "calibrate": Compass.RequestCalibration(); break;
                case "position": GeoCoordinateWatcher.Fix(new GeoCoordinate(Number(args, 0), Number(args, 1), args.Length > 2 ? Number(args, 2) : 0)); break;
                case "aim": Motion.Aim(Number(args, 0), Number(args, 1), this.CurrentPage.Orientation); break;
                case "shutter": CameraButtons.Press(Arg(args, 0)); break;
                case "orientation":
                    PageOrientation orientation;
                    if (!Enum.TryParse(Arg(args, 0), out orientation))
                    {
                        throw new HostException("no orientation " + args[0]);
                    }
                    this.CurrentPage.Turn(orientation);
                    break;
                case "wait": Dispatcher.Current.Wait((int)Number(args, 0)); break;
                case "back":
                    if (this.frame.CanGoBack)
                    {
                        this.frame.GoBack();
                        break;
                    }
                    PhoneApplicationService.Current.Close();
                    Console.WriteLine("The app has closed.");
                    return false;
                case "deactivate": PhoneApplicationService.Current.Deactivate(); break;
                case "activate": PhoneApplicationService.Current.Activate(); break;
                default: throw new HostException("unknown command " + command);
            }
            return true;
        }

        /// <summary>A new start: the app is created, Launching raised, and its default page shown.</summary>
        private void Launch()
        {
            Dispatcher.Current.Reset();
            SensorBase<CompassReading>.Started.Clear();
            SensorBase<MotionReading>.Started.Clear();
            GeoCoordinateWatcher.Started.Clear();
            CameraButtons.Reset();
            IsolatedStorageSettings.Reset();
            var app = new CalibratedCompassApp.App();
            PhoneApplicationService.Current.Launch();
            this.frame = app.RootFrame;
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"));
            var page = (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage");
            this.frame.Navigate(new Uri("/" + page, UriKind.Relative));
        }

        private void Click(string nameOrText)
        {
            var button = Descendants(this.CurrentPage).OfType<ButtonBase>().FirstOrDefault(b => b.Name == nameOrText);
            if (button != null)
            {
                button.PerformClick();
                return;
            }
            var bar = this.CurrentPage.ApplicationBar;
            var item = bar == null ? null : bar.Buttons.Cast<ApplicationBarMenuItem>().Concat(bar.MenuItems.Cast<ApplicationBarMenuItem>()).FirstOrDefault(i => i.Text == nameOrText);
            if (item == null)
            {
                throw new HostException("no button, link, checkbox or application-bar item " + nameOrText);
            }
            item.PerformClick();
        }

        private T Find<T>(string name) where T : UIElement
        {
            return Descendants(this.CurrentPage).OfType<T>().FirstOrDefault(e => (e as FrameworkElement)?.Name == name)
                ?? throw new HostException("no " + typeof(T).Name + " " + name + " on this page");
        }

        private static IEnumerable<UIElement> Descendants(UIElement element)
        {
            return new[] { element }.Concat(element.VisualChildren.SelectMany(Descendants));
        }

        /// <summary>Prints the page's visible elements as an indented tree, then its application bar.</summary>
        private void Show()
        {
            var page = this.CurrentPage;
            Print(page, 0);
            if (page.ApplicationBar != null && page.ApplicationBar.IsVisible)
            {
                Console.WriteLine("ApplicationBar");
                foreach (ApplicationBarMenuItem button in page.ApplicationBar.Buttons)
                {
                    Console.WriteLine("  button \"" + button.Text + "\"");
                }
                foreach (ApplicationBarMenuItem item in page.ApplicationBar.MenuItems)
                {
                    Console.WriteLine("  menu \"" + item.Text + "\"");
                }
            }
        }

        private static void Print(UIElement element, int depth)
        {
            if (element.Visibility == Visibility.Collapsed)
            {
                return;
            }
            var line = new string(' ', depth * 2) + element.GetType().Name;
            var name = (element as FrameworkElement)?.Name;
            if (!string.IsNullOrEmpty(name))
            {
                line += " #" + name;
            }
            switch (element)
            {
                case TextBlock text: line += " \"" + text.Text + "\""; break;
                case ListBox list:
                    line += " selected=" + list.SelectedIndex + " items=[" + string.Join(", ", list.Items.Cast<object>().Select(i => (i as ContentControl)?.Content ?? i)) + "]";
                    break;
                case ContentControl content when content.Content is string:
                    line += " \"" + content.Content + "\"";
                    break;
            }
            if (element is CheckBox box)
            {
                line += " checked=" + box.IsChecked;
            }
            if (element.RenderTransform is RotateTransform rotate)
            {
                line += " angle=" + Format(rotate.Angle);
            }
            else if (element.RenderTransform is TranslateTransform translate)
            {
                line += " at " + Format(translate.X) + "," + Format(translate.Y);
            }
            Console.WriteLine(line);
            foreach (var child in element.VisualChildren)
            {
                Print(child, depth + 1);
            }
        }

        private static string Format(double value) { return value.ToString("0.#", CultureInfo.InvariantCulture); }

        private static string Arg(string[] args, int index)
        {
            return index < args.Length ? args[index] : throw new HostException("missing argument " + (index + 1));
        }

        private static double Number(string[] args, int index)
        {
            double value;
            if (!double.TryParse(Arg(args, index), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw new HostException("not a number: " + args[index]);
            }
            return value;
        }

        /// <summary>A command the host can't carry out: printed, and the host goes on.</summary>
        private sealed class HostException : Exception
        {
            public HostException(string message) : base(message) { }
        }
    }
}
