/*
 * Captures a screen region and reduces it to one average luminance value between 0 and 1.
 * DetermineContrast times the capture, hands the bitmap to GetAverageLightness and disposes it
 * afterwards; the static GetBrightness helpers apply the same weighting to a single color.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Drawing;
using System.Drawing.Imaging;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Experience.Logging.Abstractions;
using Rect = System.Windows.Rect;
using Color = System.Windows.Media.Color;
using PixelFormat = System.Drawing.Imaging.PixelFormat;


namespace Tobii.EyeX.Interaction.Foundation
{
    public class BrightnessProvider
    {
        private readonly NativeScreenshotProvider _nativeScreenshotProvider;

        public BrightnessProvider(NativeScreenshotProvider nativeScreenshotProvider)
        {
            _nativeScreenshotProvider = nativeScreenshotProvider;
        }


        public static double GetBrightness(System.Drawing.Color col)
        {
            // Rec. 709 luma weights scaled to 0..1: pure white gives 1.0, pure green gives 0.7152.
            return (0.2126 * col.R + 0.7152 * col.G + 0.0722 * col.B) / 255;
        }

        public static double GetBrightness(Color col)
        {
            return (0.2126 * col.R + 0.7152 * col.G + 0.0722 * col.B) / 255;
        }

        /// <summary>
        /// Returns -1 when the capture fails with a Win32Exception, a value that lies outside the 0
        /// to 1 range of a computed average, so callers can tell the two apart.
        /// </summary>
        public double DetermineContrast(Rect captureRectPx)
        {
            try
            {
                var stopwatch = new Stopwatch();
                stopwatch.Start();
                using (var bitmap = _nativeScreenshotProvider.CaptureScreenRegionToBitmap(captureRectPx))
                {
                    stopwatch.Stop();
                    this.LogDebug("Completed taking screenshot. (" + stopwatch.ElapsedMilliseconds + "ms)");

                    return GetAverageLightness(bitmap);
                }
            }
            catch (System.ComponentModel.Win32Exception e)
            {
                this.LogDebug("Failed to take screenshot. Exception " + e);
                return -1;
            }
        }


        private static double GetAverageLightness(Bitmap bm)
        {
            double result = 0;
            
            //static lock bitmap for extracting bits
            Bitmap bm1 = bm;
            int w = bm.Width;
            int h = bm.Height;
            // 24bpp pixels take 3 bytes; every other format is walked as 4 bytes per pixel, with
            // the fourth byte skipped.
            int depth = bm.PixelFormat == PixelFormat.Format24bppRgb ? 3 : 4;
            BitmapData data = bm1.LockBits(new Rectangle(0, 0, bm.Width, bm.Height),
                ImageLockMode.ReadOnly, bm.PixelFormat);
            int heightInPixels = data.Height;
            int widthInBytes = data.Width * depth;
            // Stride can exceed the row width because of padding, so each row starts at origin
            // plus y times stride rather than right after the previous row's pixels.
            int stride = data.Stride;
            try
            {
            unsafe
            {
                var origin = (byte*)data.Scan0;

                for (int y = 0; y < heightInPixels; ++y)
                {
                    var currentLine = origin + y * stride;
                    for (int x = 0; x < widthInBytes; x += depth)
                    {
                        // GDI+ stores pixels blue first, so offset 2 is red, 1 is green and 0 is
                        // blue.
                        result += 0.2126 * currentLine[x + 2] + 0.7152 * currentLine[x + 1] + 0.0722 * currentLine[x];
                    }
                }
            }
            }
            finally
            {
                bm1.UnlockBits(data);
            }
            // The bitmap is unlocked after its bits are read.
            return (result / (w*h))/ 255;
        }
    }
}
