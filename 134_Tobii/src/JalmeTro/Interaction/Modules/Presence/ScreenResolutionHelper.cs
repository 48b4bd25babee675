/*
 * Reads GDI device capabilities from the whole-desktop device context to find two ratios. The
 * first compares the vertical pixels per inch with 96. The second compares the physical screen
 * height with the logical one. Their product scales WPF's primary screen size into native pixels.
 * For example, a physical height of 2160 over a logical 1440 gives 1.5, 144 pixels per inch gives
 * 144 / 96 = 1.5, and the combined factor is 2.25. A zero logical height gives (0, 0), so every
 * derived size is then zero too.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.JalmeTro.Interaction.Modules.Presence
{
    public static class ScreenResolutionHelper
    {
        [DllImport("gdi32.dll")]
        public static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        public static Tuple<double, double> GetDpiAndScalingFactor()
        {
            // A null HWND gives a Graphics object for the entire desktop, whose device context is
            // then queried.
            System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            IntPtr desktop = graphics.GetHdc();
            var logicalScreenHeight = GetDeviceCaps(desktop, 10);
            // Guards the division below; the device context is released on this path too before
            // returning.
            if (logicalScreenHeight == 0)
            {
                new object().LogError("Logical screen height reported as zero!");
                graphics.ReleaseHdc(desktop);
                graphics.Dispose();
                return new Tuple<double, double>(0, 0);
            }

            var physicalScreenHeight = GetDeviceCaps(desktop, 117);
            var verticalPixelsPerInch = GetDeviceCaps(desktop, 90);

            // The float cast forces floating-point division; with plain ints, 2160 / 1440 would
            // give 1.
            var scalingFactor = (float)physicalScreenHeight / logicalScreenHeight;
            var dpi = verticalPixelsPerInch / 96f;

            // The result is already computed, so a release failure is only logged as a warning and
            // the values are still returned.
            try
            {
                graphics.ReleaseHdc(desktop);
                graphics.Dispose();
            }
            catch (Exception e)
            {
                new object().LogWarning("Disposing graphics", e);
            }
            return new Tuple<double, double>(dpi, scalingFactor);
        }

        public static double GetCombinedScalingFactor()
        {
            // Each call acquires and releases its own device context, so the desktop is queried
            // twice.
            return GetDpiAndScalingFactor().Item1 * GetDpiAndScalingFactor().Item2;
        }

        public static Size GetNativePrimaryScreenSize(this Window window)
        {
            // A combined factor of zero after a failed query produces a 0x0 size.
            var dpiFactor = GetCombinedScalingFactor();
            var width = GetPrimaryScreenWorkingAreaSize().Width * dpiFactor;
            var height = GetPrimaryScreenWorkingAreaSize().Height * dpiFactor;
            return new Size(width, height);
        }

        public static Size GetPrimaryScreenWorkingAreaSize()
        {
            // SystemParameters gives the full primary screen size in WPF device-independent units.
            return new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
        }

        private static Size GetDpiFactor(Window window)
        {
            // M11 and M22 of the device transform are the horizontal and vertical DIU-to-pixel
            // scales; FromVisual needs the window to be shown.
            Matrix m = PresentationSource.FromVisual(window).CompositionTarget.TransformToDevice;
            double dpiFactorWidth = m.M11;
            double dpiFactorHeight = m.M22;
            return new Size(dpiFactorWidth, dpiFactorHeight);
        }
    }
}
