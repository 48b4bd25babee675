/*
 * Base for screen grabbers: stores the captured screen rectangle, exposes the latest snapshot as a
 * bitmap and as a flat byte array, and leaves capture and health checks to subclasses. After
 * filling ScreenSnapshot, a subclass calls SaveToBytesFromBitmap to refresh the byte copy.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Tobii.EyeX.Interaction.Core.Utils;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection.ScreenGrabbers
{
  public abstract class ScreenGrabberBase : DisposableBaseWithoutFinalizer, IScreenGrabber
  {
    private readonly Rectangle _screenRectangle;

    public Bitmap ScreenSnapshot
    {
      get;
      protected set;
    }

    public byte[] ScreenSnapshotBytes
    {
      get;
      protected set;
    }

    public Rectangle ScreenRectangle
    {
      get
      {
        return this._screenRectangle;
      }
    }

    protected ScreenGrabberBase(Rectangle screenRectangle)
    {
      this._screenRectangle = screenRectangle;
    }

    public abstract bool GrabScreen(GrabType grabType, int scaleReduceFactor = 1);

    public abstract bool IsBroken();

    /// <summary>
    /// Copies the bitmap into a tightly packed 4-bytes-per-pixel buffer, one row at a time. The
    /// source pointer advances by Stride, which can include padding, so the padding is skipped. A
    /// 100×50 bitmap gives 20000 bytes, 400 per row. The buffer is reallocated only when its size
    /// changes.
    /// </summary>
    protected unsafe void SaveToBytesFromBitmap()
    {
      int length = this.ScreenSnapshot.Height * this.ScreenSnapshot.Width * 4;
      if (this.ScreenSnapshotBytes == null || this.ScreenSnapshotBytes.Length != length)
        this.ScreenSnapshotBytes = new byte[length];
      System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, this.ScreenSnapshot.Width, this.ScreenSnapshot.Height);
      // Locking as Format32bppArgb guarantees 4 bytes per pixel whatever the stored format; the
      // finally block unlocks even if a copy throws.
      BitmapData bitmapdata = this.ScreenSnapshot.LockBits(rect, ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
      try
      {
        fixed (byte* numPtr = this.ScreenSnapshotBytes)
        {
          IntPtr destination = (IntPtr) ((void*) numPtr);
          IntPtr source = bitmapdata.Scan0;
          for (int index = 0; index < this.ScreenSnapshot.Height; ++index)
          {
            SharpDX.Utilities.CopyMemory(destination, source, 4 * bitmapdata.Width);
            destination += 4 * bitmapdata.Width;
            source += bitmapdata.Stride;
          }
        }
      }
      finally
      {
        this.ScreenSnapshot.UnlockBits(bitmapdata);
      }
    }
  }
}
