using System;
using System.Runtime.InteropServices;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Simple helper class for reading DPI and screen scaling factors
    /// </summary>
    public static class ScreenResolutionHelper
    {
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        private enum DeviceCap
        {
            VERTRES = 10, // Height of the screen in logical pixels
            LOGPIXELSY = 90, // Logical pixels/inch in Y
            DESKTOPVERTRES = 117 // Height of the screen in physical pixels
        }

        /// <summary>
        /// Returns the DPI scaling factor as well as the scaling factor regulated
        /// through screen resolution (Item1: DPI scaling factor, Item2: screen scaling factor)
        /// </summary>
        public static Tuple<double, double> GetDpiAndScalingFactor()
        {
            // A null window handle yields the device context of the whole desktop.
            var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            var desktop = g.GetHdc();
            var logicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.VERTRES);
            // This guards the division below against a zero divisor.
            if (logicalScreenHeight == 0) {
                new object().LogError("Logical screen height reported as zero!", null);
                g.ReleaseHdc(desktop);
                g.Dispose();
                return new Tuple<double, double>(0, 0);
            }
            var physicalScreenHeight = GetDeviceCaps(desktop, (int)DeviceCap.DESKTOPVERTRES);

            // For example, 2160 physical over 1080 logical rows give 2.0.
            var screenScalingFactor = (float)physicalScreenHeight / (float)logicalScreenHeight;
            var dpi = GetDeviceCaps(desktop, (int)DeviceCap.LOGPIXELSY);
            // For example, 144 DPI gives 1.5.
            var dpiScalingFactor = dpi / 96f; // 96 is the standard reference

            // A failure while releasing the context is only logged, so the computed factors are
            // still returned.
            try
            {
                g.ReleaseHdc(desktop);
                g.Dispose();
            }
            catch (Exception ex)
            {
                new object().LogWarning("Disposing graphics", ex);
            }

            return new Tuple<double, double>(dpiScalingFactor, screenScalingFactor);
        }

        /// <summary>
        /// Gets total scaling
        /// </summary>
        public static double GetCombinedScalingFactor()
        {
            // Each factor comes from a separate query, e.g. 1.5 * 1.0 = 1.5.
            return GetDpiAndScalingFactor().Item1 * GetDpiAndScalingFactor().Item2;
        }
    }
}
