// Replacement for the Tec server program (Tobii.QuavaRia.Server.exe), which is not in the tree. Serves the
// clients until Ctrl+C. The desktop size in pixels, which gaze points are scaled to, comes from the
// appSettings DesktopWidth and DesktopHeight (default 1920 x 1080); gaze comes from the stream library
// stand-in (samples from the file named in TOBII_SIMULATED_SAMPLES).
using System;
using System.Configuration;
using System.Threading;
using System.Windows;
using Tobii.QuavaRia.Common;

namespace Tobii.QuavaRia.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var desktop = new Size(Setting("DesktopWidth", 1920), Setting("DesktopHeight", 1080));
            using (var stop = new ManualResetEvent(false))
            using (var server = new EyeControlServer(PathsAndConstants.ClientAppConfig, desktop))
            {
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Console.WriteLine("Serving at {0}{1}.", server.Address, server.Service.IsEyeTrackerConnected ? string.Empty : " (no eye tracker)");
                stop.WaitOne();
            }

            return 0;
        }

        private static double Setting(string name, double defaultValue)
        {
            double value;
            return double.TryParse(ConfigurationManager.AppSettings[name], out value) ? value : defaultValue;
        }
    }
}
