/*
 * Captures a screen rectangle with GDI. A memory device context compatible with a window's DC
 * receives a BitBlt copy of the region. The copy becomes a System.Drawing Bitmap and, for WPF, is
 * converted to a BitmapSource at a requested size. Window handles default to the desktop window.
 * Each GDI object created here is released after use, and the conversion methods delete the
 * HBITMAP that GetHbitmap creates.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Size = System.Windows.Size;

namespace Tobii.EyeX.Common.Utils
{
	public class NativeScreenshotProvider
	{
		private readonly Gdi32 _gdi32 = new Gdi32();
		private readonly User32 _user32 = new User32();

		public BitmapSource CaptureScreenRegion(Rect screenRectPx, Size? destinationSizeDiu = null)
		{
			var desktopWindow = _user32.GetDesktopWindow();
			return CaptureScreenRegion(screenRectPx, desktopWindow, destinationSizeDiu);
		}

		public BitmapSource CaptureScreenRegion(Rect screenRectPx, IntPtr windowHandle, Size? destinationSizeDiu = null)
		{
			var timer = new System.Diagnostics.Stopwatch();
			timer.Start();
			// The rectangle is given in physical pixels, and fractional sizes are truncated.
			var screenRectWidthPx = (int)screenRectPx.Width;
			var screenRectHeightPx = (int)screenRectPx.Height;

			// Default destination size is physical pixel size.
			if (destinationSizeDiu == null)
				destinationSizeDiu = new Size(screenRectWidthPx, screenRectHeightPx);

			BitmapSource bitmapSource = null;
			using (var captureBitmap = CaptureScreenRegionToBitmap(screenRectPx, windowHandle))
			{
				// The output is scaled to the destination size. For example, a 200x100 px region
				// with a destination of 100x50 is halved on each axis.
				var bitmapSizeOptions = BitmapSizeOptions.FromWidthAndHeight((int)destinationSizeDiu.Value.Width, (int)destinationSizeDiu.Value.Height);
				var hBitmap = captureBitmap.GetHbitmap();
				// Int32Rect.Empty uses the whole bitmap as the source.
				bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, bitmapSizeOptions);
				// GetHbitmap creates a new GDI bitmap that belongs to the caller, so it is deleted
				// once the conversion is done.
				_gdi32.DeleteObject(hBitmap);
			}

			timer.Stop();
			this.LogDebug("Completed taking screenshot. (" + timer.ElapsedMilliseconds + "ms)");
			return bitmapSource;
		}

		public Bitmap CaptureScreenRegionToBitmap(Rect screenRectPx)
		{
			var desktopWindow = _user32.GetDesktopWindow();
			return CaptureScreenRegionToBitmap(screenRectPx, desktopWindow);
		}

		private Bitmap CaptureScreenRegionToBitmap(Rect screenRectPx, IntPtr srcWindowHandle)
		{
			Bitmap bitmap = null;
			try
			{
				var hWindowDc = _user32.GetWindowDC(srcWindowHandle);
				var hMemoryDc = _gdi32.CreateCompatibleDC(hWindowDc);
				var hBitmap = _gdi32.CreateCompatibleBitmap(hWindowDc, (int)screenRectPx.Width, (int)screenRectPx.Height);
				var hOld = _gdi32.SelectObject(hMemoryDc, hBitmap);

				// CaptureBlt includes layered windows in the copy. A failed BitBlt is only logged,
				// and the bitmap is still built and returned.
				if (!_gdi32.BitBlt(hMemoryDc, 0, 0, (int)screenRectPx.Width, (int)screenRectPx.Height, hWindowDc,
					(int)screenRectPx.X, (int)screenRectPx.Y, CopyPixelOperation.CaptureBlt | CopyPixelOperation.SourceCopy))
					this.LogWarning("Failed to capture screen region (BitBlt) Screen rect: " + screenRectPx, new Win32Exception());

				// FromHbitmap makes its own copy, which is why hBitmap can be deleted right
				// afterwards.
				bitmap = System.Drawing.Image.FromHbitmap(hBitmap);

				// The original object is selected back before the bitmap is deleted, because GDI
				// should not delete a bitmap that is still selected into a DC. The memory DC is
				// deleted and the window DC released last.
				_gdi32.SelectObject(hMemoryDc, hOld);
				_gdi32.DeleteObject(hBitmap);
				_gdi32.DeleteDC(hMemoryDc);

				if (!_user32.ReleaseDC(srcWindowHandle, hWindowDc))
					this.LogWarning("Failed to capture screen region (ReleaseDC) Screen rect: " + screenRectPx, new Win32Exception());
			}
			catch (Win32Exception exception)
			{
				// Only Win32Exception is caught. The method then returns whatever bitmap was
				// assigned before the throw, possibly null.
				this.LogWarning("Failed to capture screen region", exception);
			}

			return bitmap;
		}

		/// <summary>
		/// Disposes the bitmap it is given. rect picks the source region and also sets the output
		/// size, so the crop is not scaled.
		/// </summary>
		public BitmapSource BitmapSourceFromScreen(Bitmap bitmap, Rect rect)
		{
			BitmapSource bitmapSource = null;
			using (bitmap)
			{
				var bitmapSizeOptions = BitmapSizeOptions.FromWidthAndHeight((int)rect.Width, (int)rect.Height);
				var hBitmap = bitmap.GetHbitmap();

				bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(
					hBitmap,
					IntPtr.Zero,
					new Int32Rect((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height),
					bitmapSizeOptions);

				// Release GDI resource
				_gdi32.DeleteObject(hBitmap);
			}

			return bitmapSource;
		}
	}
}
