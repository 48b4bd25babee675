using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Briteza.Common.Models.Displays;
using Briteza.Common.PInvokes;
using Briteza.Common.PInvokes.User32Types;

namespace Briteza.Common.Utils
{
    /// <summary>
    /// Finds the displays attached to the desktop.
    /// </summary>
    public static class DisplayUtils
    {
        public static IEnumerable<Display> EnumerateDisplays()
        {
            return System.Windows.Forms.Screen.AllScreens.Select(screen => new Display
            {
                DeviceName = screen.DeviceName,
                MonitorId = GetMonitorId(screen.DeviceName),
                Bounds = new Rect(screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height)
            }).ToList();
        }

        /// <summary>
        /// Returns the display with the given device name (e.g. \\.\DISPLAY1), or null.
        /// </summary>
        public static Display GetDisplay(string deviceName)
        {
            return EnumerateDisplays().FirstOrDefault(display => display.DeviceName == deviceName);
        }

        /// <summary>
        /// The display id stored on an eye tracker: the monitor id, '#', the display's device name.
        /// Null when the monitor id is unknown.
        /// </summary>
        public static string GenerateTobiiFormattedDisplayId(Display display)
        {
            return string.IsNullOrWhiteSpace(display?.MonitorId) ? null : $"{display.MonitorId}#{display.DeviceName}";
        }

        /// <summary>
        /// The hardware id of the monitor on a display: "DEL4085" of "MONITOR\DEL4085\{...}\0001".
        /// </summary>
        private static string GetMonitorId(string deviceName)
        {
            var device = new DisplayDevice { Cb = Marshal.SizeOf(typeof(DisplayDevice)) };
            if (!NativeMethods.EnumDisplayDevices(deviceName, 0, ref device, 0))
                return null;

            var parts = device.DeviceId?.Split('\\');
            return parts != null && parts.Length > 1 ? parts[1] : null;
        }
    }
}
