/*
 * Captures a rectangle of the screen and returns it as a WPF BitmapSource, or null if any step
 * throws. The bounds are scaled to device pixels, copied into a GDI+ bitmap, converted through a
 * GDI bitmap handle, and that handle is released in the finally block.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public static class ScreenshotProvider
    {
        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr onj);

        public static BitmapSource GetFullScreenShot(Window window, Rectangle bounds)
        {
            // Bounds are multiplied by the combined display scaling, so 100x50 at (10,20) with
            // factor 1.5 becomes 150x75 at (15,30); the int casts later truncate any fractions.
            var scalingFactor = ScreenResolutionHelper.GetCombinedScalingFactor();
            var height = bounds.Height * scalingFactor;
            var width = bounds.Width * scalingFactor;
            var x = bounds.Left * scalingFactor;
            var y = bounds.Top * scalingFactor;

            var hBitmap = IntPtr.Zero;
            try
            {
                using (var bitmap = new Bitmap((int)width, (int)height))
                {
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        g.CopyFromScreen((int)x, (int)y, 0, 0, bitmap.Size);
                    }
                    hBitmap = bitmap.GetHbitmap();

                    return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch (Exception)
            {
                // ignored
            }
            finally
            {
                // Runs after the return value is built as well as after a failure, so the GDI
                // handle is always deleted once created.
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
            }

            return null;
        }
    }

}
