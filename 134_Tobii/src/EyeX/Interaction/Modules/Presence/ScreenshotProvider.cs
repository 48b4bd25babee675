/*
 * Captures a screen region as a WPF BitmapSource. The bounds are scaled by the combined DPI
 * factor, the pixels are copied from the screen into a GDI+ Bitmap, and the result is converted
 * through a GDI bitmap handle that is deleted in the finally block once created. Any exception
 * gives null.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public static class ScreenshotProvider
    {
        /// <summary>
        /// Frees the GDI handle made by GetHbitmap, which the garbage collector does not release.
        /// </summary>
        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr onj);

        public static BitmapSource GetFullScreenShot(Window window, Rectangle bounds)
        {
            // Example: bounds 1920x1080 at left 100 with factor 1.5 give a 2880x1620 bitmap copied
            // from x 150; the int casts below truncate fractions.
            var currentScreenDpiScaling = ScreenResolutionHelper.GetCombinedScalingFactor();
            var bitmapHeight = bounds.Height * currentScreenDpiScaling;
            var bitmapWidth = bounds.Width * currentScreenDpiScaling;
            var bitmapLeft = bounds.Left * currentScreenDpiScaling;
            var bitmapTop = bounds.Top * currentScreenDpiScaling;
            var hBitmap = IntPtr.Zero;
            try
            {
                using (var bitmap = new Bitmap((int)bitmapWidth, (int)bitmapHeight))
                {
                    using (var graph = Graphics.FromImage(bitmap))
                    {
                        graph.CopyFromScreen((int)bitmapLeft, (int)bitmapTop,
                            0, 0, bitmap.Size);
                    }

                    hBitmap = bitmap.GetHbitmap();
                    // The BitmapSource keeps its own pixels, so the handle can be deleted in
                    // finally after this returns.
                    return Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch (Exception e)
            {
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
            }

            // Reached only when capture or conversion threw.
            return null;
        }
    }
}
