using System;
using System.IO;
using PhoneHost;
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
            return new HostRun();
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
