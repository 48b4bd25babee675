/*
 * Reads a window's class name and title through a settable User32 facade and returns null when the
 * call copies nothing.
 */
namespace Tobii.EyeX.Interaction.Core.Utils
{
    using System;
    using System.ComponentModel;
    using System.Text;

    using Tobii.Experience.Logging.Abstractions;
    using Tobii.Tech.NETCommon.Interop;

    public static class WindowInformationUtils
    {
        static WindowInformationUtils()
        {
            User32 = new User32();
        }

        public static User32Facade User32 { get; set; }

        public static string GetClassName(IntPtr hWnd)
        {
            var buffer = new StringBuilder(100);
            if (User32.GetClassName(hWnd, buffer, buffer.Capacity) == 0)
            {
                // Win32Exception's parameterless constructor captures the last Win32 error, which
                // is why it is created right after the failed call.
                LogExtensions.LogInfo(typeof(WindowInformationUtils), $"Unable to get class name for {hWnd}.",
                                      new Win32Exception());
                return null;
            }

            return buffer.ToString();
        }

        public static string GetWindowText(IntPtr hWnd)
        {
            var buffer = new StringBuilder(255);
            // A window with an empty title also yields 0, so null covers both failure and no text.
            // Titles longer than the buffer are cut to fit.
            if (User32.GetWindowText(hWnd, buffer, buffer.Capacity) == 0)
            {
                return null;
            }

            return buffer.ToString();
        }
    }

}
