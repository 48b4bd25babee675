// Replacement for the EyeAssist server program (ZalreRia.EyeAssist.Server.exe), which is not in the tree. Serves
// the EyeAssist clients until Ctrl+C; on stopping it asks them to exit. Like the real server it starts Windows
// Control unless started with --nowindowscontrol. Settings are kept in the file named by the
// EYEASSIST_SETTINGS_FILE environment variable, by default EyeAssistSettings.txt in the user's local application
// data folder; the eye tracker is the stream library stand-in's.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ZalreRia.EyeAssist.Client.Applet;

namespace ZalreRia.EyeAssist.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var settingsFile = Environment.GetEnvironmentVariable("EYEASSIST_SETTINGS_FILE");
            if (string.IsNullOrEmpty(settingsFile))
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalreRia", "EyeAssist");
                Directory.CreateDirectory(folder);
                settingsFile = Path.Combine(folder, "EyeAssistSettings.txt");
            }

            EyeAssistServer server;
            try
            {
                server = new EyeAssistServer(settingsFile);
            }
            catch (CommunicationException exception)
            {
                Console.WriteLine("Not serving: {0}", exception.Message);
                return 1;
            }

            using (var stop = new ManualResetEvent(false))
            using (server)
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                Console.WriteLine("EyeAssist server running{0}.", server.Service.GetEyeTrackerIdentity().SerialNumber.Length == 0 ? " (no eye tracker)" : string.Empty);

                if (!args.Any(arg => string.Equals(arg, "--nowindowscontrol", StringComparison.OrdinalIgnoreCase)))
                {
                    var windowsControl = new WindowsControlApplication();
                    if (windowsControl.IsInstalled && !windowsControl.IsRunning)
                    {
                        windowsControl.Launch();
                    }
                }

                stop.WaitOne();
                server.Service.RequestClientShutdown();
            }

            return 0;
        }
    }
}
