/*
 * Captures a screen region as a WPF BitmapSource: bounds in device-independent units are scaled to
 * physical pixels, copied into a GDI+ bitmap and converted through a GDI bitmap handle.
 */
namespace Tobii.Experience.Streaming.Actions.PrivacyBlur
{
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;
using Tobii.Tech.NETCommon.Displays;

    internal class ScreenshotProvider : IScreenshotProvider
    {
        public BitmapSource GetFullScreenShot(Rectangle bounds)
        {
            // Example: bounds (100, 50, 1920x1080) at scale 1.5 capture a 2880x1620 area starting
            // at (150, 75); the int casts truncate fractions.
            var scale = (double)ScreenResolutionHelper.GetCombinedScalingFactor();

            // the scale is used to transform point and sizes from dpi independent units to physical pixels, therefore the top and left coordinates must be taken into account
            double height = bounds.Height * scale;
            double width = bounds.Width * scale;
            double left = bounds.Left * scale;
            double top = bounds.Top * scale;

            var hBitmap = IntPtr.Zero;
            try
            {
                using (var bitmap = new Bitmap((int)width, (int)height))
                {
                    using (var graphics = Graphics.FromImage(bitmap))
                    {
                        graphics.CopyFromScreen((int)left, (int)top, 0, 0, bitmap.Size);
                    }

                    // GetHbitmap creates a GDI object the caller owns; the finally block deletes
                    // it after the conversion or after a failure.
                    hBitmap = bitmap.GetHbitmap();
                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
            }
            // Reached only when a step threw, such as for a zero-sized bitmap; callers receive
            // null instead of an exception.
            return null;
        }

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr onj);
    }
}
