using System;
using System.Runtime.InteropServices;
using System.Windows;
using Tobii.EyeX.Interaction.Core.Views;

namespace Tobii.EyeX.Interaction.Foundation.Bootstrapping
{
    public static class AppHelper
    {
        [Flags]
        internal enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000,
        }

        [DllImport("kernel32.dll")]
        private static extern ErrorModes SetErrorMode(ErrorModes mode);

        /// <summary>
        /// Creates a WPF window, so it must run on the application's UI thread. It replaces any
        /// MainWindow already set.
        /// </summary>
        public static void MakeAppClosableByInstallers(Application app)
        {
            app.ShutdownMode = ShutdownMode.OnMainWindowClose; // Needed to be able to close the application from Repair and Uninstall applications
            app.MainWindow = new MainApplicationWindow();
            app.MainWindow.Show(); // Needed for this to work under Windows 10, as the window must exist for MainWindow to be the main window of the application
            // Hidden straight after Show, so the window stays invisible but remains registered as
            // the main window.
            app.MainWindow.Hide();
        }

        public static void DisableWindowsErrorMessages()
        {
            // SetErrorMode returns the previous mode. The inner call fetches it by briefly setting
            // 0, and the outer call adds three flags on top, so existing flags are kept.
            SetErrorMode(SetErrorMode(ErrorModes.SYSTEM_DEFAULT) |
                         ErrorModes.SEM_NOGPFAULTERRORBOX |
                         ErrorModes.SEM_FAILCRITICALERRORS |
                         ErrorModes.SEM_NOOPENFILEERRORBOX);
        }
    }
}
