/*
 * Startup helpers for a WPF application. One gives the app a hidden main window whose closing ends
 * the process. The other stops Windows from showing error dialogs for the process.
 */
using Tobii.EyeX.Interaction.Core.Views;
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace Tobii.EyeX.Interaction.Core.Bootstrapping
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
            SEM_NOOPENFILEERRORBOX = 0x8000
        }

        public static void MakeAppClosableByInstallers(Application app)
        {
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // Show then Hide creates the window without leaving it visible; with
            // OnMainWindowClose, closing this window shuts the application down.
            app.MainWindow = new MainApplicationWindow();
            app.MainWindow.Show();
            app.MainWindow.Hide();
        }

        public static void DisableWindowsErrorMessages()
        {
            // The inner call sets the default mode and returns the previous one; the outer call
            // restores that mode with three more flags ORed in, so flags already set are kept.
            SetErrorMode(SetErrorMode(ErrorModes.SYSTEM_DEFAULT) |
                ErrorModes.SEM_NOGPFAULTERRORBOX |
                ErrorModes.SEM_FAILCRITICALERRORS |
                ErrorModes.SEM_NOOPENFILEERRORBOX);
        }

        [DllImport("kernel32.dll")]
        private static extern ErrorModes SetErrorMode(ErrorModes mode);
    }
}
