using System;
using System.Runtime.InteropServices;

namespace Tobii.Cx.Popup.Common.Utilities
{
    /// <summary>
    /// On Windows 10 a window opened while the start menu (the launcher) is shown stays behind it;
    /// this tells whether the launcher is shown and closes it so the new window comes to the front.
    /// </summary>
    public class Windows10Helper
    {
        private const byte VkLeftWindows = 0x5B;
        private const uint KeyEventKeyUp = 0x0002;

        [ComImport]
        [Guid("2246EA2D-CAEA-4444-A3C4-6DE827E44313")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IAppVisibility
        {
            int GetAppVisibilityOnMonitor(IntPtr monitor, out int mode);

            int IsLauncherVisible([MarshalAs(UnmanagedType.Bool)] out bool visible);
        }

        [ComImport]
        [Guid("7E5FE3D9-985F-4908-91F9-EE19F9FD1514")]
        private class AppVisibility
        {
        }

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, UIntPtr extraInfo);

        public bool IsLauncherVisible()
        {
            var appVisibility = (IAppVisibility)new AppVisibility();
            try
            {
                bool visible;
                return appVisibility.IsLauncherVisible(out visible) == 0 && visible;
            }
            finally
            {
                Marshal.ReleaseComObject(appVisibility);
            }
        }

        /// <summary>
        /// Closes the launcher with a press of the Windows key.
        /// </summary>
        public void SwitchToNewlyOpenedApplication()
        {
            keybd_event(VkLeftWindows, 0, 0, UIntPtr.Zero);
            keybd_event(VkLeftWindows, 0, KeyEventKeyUp, UIntPtr.Zero);
        }
    }
}
