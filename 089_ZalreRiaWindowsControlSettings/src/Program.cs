/*
 * Entry point that names the STA UI thread, sets up logging and starts the WPF App as a single
 * instance for each Windows session.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ZalreRia.SharedComponents.Application;
using ZalreRia.SharedComponents.Logging;

namespace ZalreRia.WindowsControl.Settings
{
    static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Thread.CurrentThread.Name = "WindowsControlSettings_STAThread";
            Log.Configure("Windows Control Settings");
            // The session id goes into the instance key, so keys differ between sessions; session
            // 2, for example, uses ZalreRia.WindowsControl.Settings_2.
            var sessionId = Process.GetCurrentProcess().SessionId;

            new App().RunAsSingleInstance("ZalreRia.WindowsControl.Settings_" + sessionId, args);
        }
    }
}
