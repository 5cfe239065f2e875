using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using PhoneHost;
using SolarCalculator.Sensors;
using Xunit;

// The tests share Application.Current and the phone's statics, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalibratedCompassApp.Tests
{
    /// <summary>Drives the host as the start command does and returns what it printed.</summary>
    public class HostRun
    {
        public Phone Phone { get; } = new Phone();

        /// <summary>A fresh phone: no saved settings nor pictures in the working folder.</summary>
        public static HostRun Fresh()
        {
            foreach (var folder in new[] { "IsolatedStorage", "MediaLibrary" })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            return NewProcess();
        }

        /// <summary>A new run of the host: the app's statics as a new process has them.</summary>
        public static HostRun NewProcess()
        {
            var history = typeof(MockCompassReading).GetField("lastCompassReadings", BindingFlags.NonPublic | BindingFlags.Static);
            ((IList)history.GetValue(null)).Clear();
            App.UseLocationServices = false;
            App.MagneticDeclinationModelValue = default;
            App.OrientationMode = default;
            return new HostRun();
        }

        /// <summary>
        /// A fresh phone whose app was set, on its settings page, to use the location and the model
        /// at that list index, then closed and started again.
        /// </summary>
        public static HostRun WithLocation(int model)
        {
            Fresh().Run("answer ok", "launch", "check chkUseDeviceLocation on", "select lstModel " + model, "back", "back");
            var run = NewProcess();
            run.Run("answer cancel", "launch");
            return run;
        }

        /// <summary>The last line printed that names the element.</summary>
        public static string Line(string output, string element)
        {
            return output.Split('\n').LastOrDefault(l => l.Contains(element))?.Trim();
        }

        public T Element<T>(string name) where T : FrameworkElement
        {
            return (T)this.Phone.CurrentPage.FindName(name);
        }

        public string Run(params string[] lines)
        {
            var saved = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                foreach (var line in lines)
                {
                    Assert.True(this.Phone.Run(line) || line == "back", "the host ended at " + line + ":\n" + output);
                }
            }
            finally
            {
                Console.SetOut(saved);
            }
            return output.ToString();
        }
    }
}
