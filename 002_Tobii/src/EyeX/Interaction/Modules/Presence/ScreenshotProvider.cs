/*
 * Captures a rectangle of the screen as a WPF BitmapSource. The requested bounds are first scaled
 * by the combined display scaling factor, then the pixels are copied through GDI+ and converted
 * from an HBITMAP. Any exception during capture is swallowed and null is returned. The GDI bitmap
 * handle is released whenever one was created.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Tobii.Tech.NETCommon.Displays;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    public class ScreenshotProvider : IScreenshotProvider
    {
        public System.Windows.Media.Imaging.BitmapSource GetFullScreenShot(Rectangle bounds)
        {
            // Bounds are converted to physical pixels. For example, bounds at (100, 50) sized
            // 1920x1080 with factor 1.5 become (150, 75) sized 2880x1620. The int casts below
            // truncate any fraction.
            double scaleFactor = ScreenResolutionHelper.GetCombinedScalingFactor();

            double scaledBoundsHeight = bounds.Height * scaleFactor;
            double scaledBoundsWidth = bounds.Width * scaleFactor;
            double scaledBoundsLeft = bounds.Left * scaleFactor;
            double scaledBoundsTop = bounds.Top * scaleFactor;

            IntPtr bitmapHandle = IntPtr.Zero;

            try
            {
                using (var bitmap = new Bitmap((int)scaledBoundsWidth, (int)scaledBoundsHeight))
                {
                    using (Graphics gfx = Graphics.FromImage(bitmap))
                    {
                        gfx.CopyFromScreen((int)scaledBoundsLeft, (int)scaledBoundsTop, 0, 0, bitmap.Size);
                    }

                    bitmapHandle = bitmap.GetHbitmap();

                    return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        bitmapHandle,
                        IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs after the return value is built, so the HBITMAP from GetHbitmap is
                // freed whether the conversion succeeded or threw.
                if (bitmapHandle != IntPtr.Zero)
                {
                    DeleteObject(bitmapHandle);
                }
            }

            return null;
        }

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr onj);
    }
}
