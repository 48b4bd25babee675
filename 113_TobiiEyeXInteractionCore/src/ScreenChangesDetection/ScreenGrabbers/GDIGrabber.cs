/*
 * Captures a screen rectangle with GDI+ CopyFromScreen into a full-size bitmap and, for factors
 * other than 1, scales it into a second cached bitmap. ScreenSnapshot is pointed at whichever
 * bitmap holds the result, so its contents last only until the next grab. BytesBGRA additionally
 * calls SaveToBytesFromBitmap. Once disposed, IsBroken reports true.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using Tobii.Tech.NETCommon.Mathematics;
using Size = System.Drawing.Size;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection.ScreenGrabbers
{
    public class GDIGrabber : ScreenGrabberBase
    {
        private readonly Bitmap _screenShotBitmap;
        private Bitmap _resizedBitmap;
        private int _scaleReduceFactor = -1;

        public GDIGrabber(Rectangle screenRectangle)
            : base(screenRectangle)
        {
            // Allocated once at full screen size and overwritten by each grab.
            _screenShotBitmap = new Bitmap(
                (int)ScreenRectangle.Width,
                (int)ScreenRectangle.Height,
                PixelFormat.Format32bppArgb);
        }

        public override bool GrabScreen(GrabType grabType, int scaleReduceFactor = 1)
        {
            using (var gfx = Graphics.FromImage(_screenShotBitmap))
            {
                // Copies from the rectangle's screen position to the bitmap's origin, so bitmap
                // pixel (0,0) is the rectangle's top-left corner.
                gfx.CopyFromScreen((int)ScreenRectangle.X, (int)ScreenRectangle.Y, 0, 0, new Size((int)ScreenRectangle.Width, (int)ScreenRectangle.Height), CopyPixelOperation.SourceCopy);
            }

            if (scaleReduceFactor == 1)
            {
                // No copy is made; ScreenSnapshot shares the capture bitmap itself.
                ScreenSnapshot = _screenShotBitmap;
            }
            else
            {
                ResizeImage(scaleReduceFactor);
                ScreenSnapshot = _resizedBitmap;
            }

            if (grabType == GrabType.Bitmap)
            {
                return true;
            }
            if (grabType == GrabType.BytesBGRA)
            {
                SaveToBytesFromBitmap();
                return true;
            }

            throw new NotImplementedException("GrabType not supported: " + grabType);
        }

        public override bool IsBroken()
        {
            return IsDisposed;
        }

        protected override void DisposeManagedResources()
        {
            // ScreenSnapshot refers to one of these two bitmaps, so disposing them covers it.
            _screenShotBitmap.Dispose();
            if (_resizedBitmap != null)
            {
                _resizedBitmap.Dispose();
            }
            base.DisposeManagedResources();
        }

        private void ResizeImage(int scaleReduceFactor)
        {
            // The cached bitmap is dropped only when the factor changes; otherwise the same target
            // is redrawn each time.
            if (_scaleReduceFactor != scaleReduceFactor)
            {
                _scaleReduceFactor = scaleReduceFactor;
                if (_resizedBitmap != null)
                {
                    _resizedBitmap.Dispose();
                    _resizedBitmap = null;
                }
            }
            // Size rounded up: a 1366-pixel width with factor 4 gives 1365 / 4 = 341.25, truncated
            // to 341, plus one is 342.
            _resizedBitmap = _resizedBitmap ?? new Bitmap((int)((ScreenRectangle.Width - 1) / scaleReduceFactor) + 1, (int)((ScreenRectangle.Height - 1) / scaleReduceFactor) + 1, PixelFormat.Format32bppArgb);
            using (var graphics = Graphics.FromImage(_resizedBitmap))
            {
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighSpeed;
                graphics.InterpolationMode = InterpolationMode.Default;
                graphics.SmoothingMode = SmoothingMode.HighSpeed;
                graphics.PixelOffsetMode = PixelOffsetMode.HighSpeed;
                using (var wrapMode = new ImageAttributes())
                {
                    // Mirroring beyond the source edge stops the scaling filter from fading the
                    // border toward transparent.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    graphics.DrawImage(
                        _screenShotBitmap,
                        new System.Drawing.Rectangle(0, 0, _resizedBitmap.Width, _resizedBitmap.Height),
                        0,
                        0,
                        _screenShotBitmap.Width,
                        _screenShotBitmap.Height,
                        GraphicsUnit.Pixel,
                        wrapMode);
                }
            }
        }
    }
}
