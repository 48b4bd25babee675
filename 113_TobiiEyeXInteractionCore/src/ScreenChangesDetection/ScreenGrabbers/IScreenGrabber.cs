using System;
using System.Drawing;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection.ScreenGrabbers
{
    /// <summary>
    /// What a grab leaves behind: the bitmap only, or the bitmap and its pixels as packed BGRA bytes.
    /// </summary>
    public enum GrabType
    {
        Bitmap,
        BytesBGRA
    }

    /// <summary>
    /// Grabs one screen rectangle, scaled down by a factor, into ScreenSnapshot (and
    /// ScreenSnapshotBytes). A broken grabber (its device lost) is replaced by a new one.
    /// </summary>
    public interface IScreenGrabber : IDisposable
    {
        Bitmap ScreenSnapshot { get; }

        byte[] ScreenSnapshotBytes { get; }

        Rectangle ScreenRectangle { get; }

        bool GrabScreen(GrabType grabType, int scaleReduceFactor = 1);

        bool IsBroken();
    }

    /// <summary>
    /// Creates the grabber that suits the system for a screen rectangle.
    /// </summary>
    public interface IScreenGrabberFactory : IDisposable
    {
        IScreenGrabber Create(Rectangle screenRectangle);
    }
}
