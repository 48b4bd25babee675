/*
 * Starts the installer by naming the main thread, building App from the arguments and running it.
 */
using System;
using System.Threading;

namespace ZalreRia.WindowsControl.Bootstrapper
{
    internal class Startup
    {
        /// <summary>
        /// WPF requires its UI thread to be single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Thread.CurrentThread.Name = "WindowsControlInstallation_STAThread";
            App app = new App(args);
            app.Run();
        }
    }
}
