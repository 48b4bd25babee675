namespace Tobii.EyeX.Interaction.TemporaryCommon
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using Tobii.Tech.NETCommon.Interop;
    using Tobii.Tech.NETCommon.Logging;
    using Size = System.Windows.Size;


    public class NativeScreenshotProvider
    {
        public BitmapSource CaptureScreenRegion(Rect screenRectPx, Size? destinationSizeDiu = null)
        {
            // The desktop window is the source, so the rect is read from the whole desktop's
            // device context.
            var windowHandle = _user32.GetDesktopWindow();
            return CaptureScreenRegion(screenRectPx, windowHandle, destinationSizeDiu);
        }

        /// <summary>
        /// Capture a screen region and return it as a BitmapSource.
        /// </summary>
        /// <param name="screenRectPx">A rect in the physical coordinates of the display</param>
        public BitmapSource CaptureScreenRegion(Rect screenRectPx, IntPtr windowHandle, Size? destinationSizeDiu = null)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            // Fractional sizes are truncated, so 100.9 px becomes 100.
            var height = (int)screenRectPx.Height;
            var width = (int)screenRectPx.Width;
            if (destinationSizeDiu == null)
            {
                // Without a destination size the result keeps the captured pixel size, so no
                // scaling happens.
                destinationSizeDiu = new Size(width, height);
            }

            BitmapSource screenshot = null;
            using (var bitmap = CaptureScreenRegionToBitmap(screenRectPx, windowHandle))
            {
                // At first, we wanted to only keep the screen size bitmap and then use a TransformedBitmap to scale it down after, but at time of writing
                // WPF/.NET does not exhibit any timing benefit from downsizing the bitmap in a separate step, instead it might even be slower.
                var sizeOptions = BitmapSizeOptions.FromWidthAndHeight((int)destinationSizeDiu.Value.Width, (int)destinationSizeDiu.Value.Height);
                // GetHbitmap creates a new GDI bitmap owned by the caller. It is deleted once WPF
                // has copied it into the BitmapSource.
                var hBitmap = bitmap.GetHbitmap();
                screenshot = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, sizeOptions);
                _gdi32.DeleteObject(hBitmap);
            }

            stopwatch.Stop();
            // Timing is logged for every capture, including failed ones.
            this.LogDebug($"Completed taking screenshot. ({stopwatch.ElapsedMilliseconds}ms)");

            return screenshot;
        }

        public Bitmap CaptureScreenRegionToBitmap(Rect screenRectPx)
        {
            var windowHandle = _user32.GetDesktopWindow();
            return CaptureScreenRegionToBitmap(screenRectPx, windowHandle);
        }

        private Bitmap CaptureScreenRegionToBitmap(Rect screenRectPx, IntPtr srcWindowHandle)
        {
            Bitmap bitmap = null;

            // WPF only gives us a bitmap for secondary displays (see http://stackoverflow.com/questions/2159327/how-can-windows-5-wpf-screen-capturing-return-a-secondary-display-not-just-prima)
            // And the below code doesn't work on UWP/Store (GetDC not supported), so we must use a native way to capture the screen
            try
            {
                // Get a desktop device context, from the window we want to get a screenshot from
                var srcDisplayDc = _user32.GetWindowDC(srcWindowHandle);
                // The memory DC and the bitmap are made compatible with the source DC so BitBlt
                // can copy into them.
                var memoryDc = _gdi32.CreateCompatibleDC(srcDisplayDc);
                var bitmapHandle = _gdi32.CreateCompatibleBitmap(srcDisplayDc, (int)screenRectPx.Width, (int)screenRectPx.Height);

                // The bitmap has to be selected into the memory DC before BitBlt can draw into it.
                var prevBitmap = _gdi32.SelectObject(memoryDc, bitmapHandle);
                if (!_gdi32.BitBlt(
                        memoryDc,                       // Destination window device context
                        0, 0,                           // Destination x and y
                        (int)screenRectPx.Width,        // Width of region to screenshot
                        (int)screenRectPx.Height,       // Height of region to screenshot
                        srcDisplayDc,                   // Source device context
                        (int)screenRectPx.X,            // Source x and
                        (int)screenRectPx.Y,            // Source y
                        CopyPixelOperation.SourceCopy | CopyPixelOperation.CaptureBlt))
                {
                    // CaptureBlt includes layered windows in the copy. On failure the bitmap is
                    // still returned, with undefined content.
                    this.LogWarning("Failed to capture screen region (BitBlt) Screen rect: " + screenRectPx, new Win32Exception());
                    // Just carry on, no need to return
                }

                // Image.FromHbitmap copies the pixels, so the GDI handle can be deleted right
                // after.
                bitmap = Image.FromHbitmap(bitmapHandle);

                // Cleanup
                _gdi32.SelectObject(memoryDc, prevBitmap);
                _gdi32.DeleteObject(bitmapHandle);

                // Release screen DC
                _gdi32.DeleteDC(memoryDc);
                // ReleaseDC pairs with the GetWindowDC call above.
                if (!_user32.ReleaseDC(srcWindowHandle, srcDisplayDc))
                {
                    this.LogWarning("Failed to capture screen region (ReleaseDC) Screen rect: " + screenRectPx, new Win32Exception());
                    // Just carry on, no need to return
                }
            }
            catch (Win32Exception e)
            {
                // Only Win32Exception is caught. The method then returns null, or the bitmap if it
                // was already created.
                this.LogWarning("Failed to capture screen region", e);
                // Just carry on, no need to return
            }

            return bitmap;
        }

        public BitmapSource BitmapSourceFromScreen(Bitmap bitmap, Rect rect)
        {
            BitmapSource screenshot = null;

            // The passed bitmap is disposed here, so callers must not use it afterwards.
            using (bitmap)
            {
                var sizeOptions = BitmapSizeOptions.FromWidthAndHeight((int)rect.Width, (int)rect.Height);
                var hBitmap = bitmap.GetHbitmap();
                // The source rect crops the bitmap, and the size options keep the crop at its own
                // size, so no scaling happens.
                screenshot = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height), sizeOptions);
                _gdi32.DeleteObject(hBitmap);
            }

            return screenshot;
        }

        private readonly Gdi32Facade _gdi32 = new Gdi32();
        private readonly User32Facade _user32 = new User32();
    }
}
