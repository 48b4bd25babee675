using SharpDX.Mathematics.Interop;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.ScreenChangesDetection.ScreenGrabbers
{
    public static class RawRectangleExtensions
    {
        public static Rectangle ToRectangle(this RawRectangle rectangle)
        {
            return new Rectangle(rectangle.Left, rectangle.Top, rectangle.Right - rectangle.Left, rectangle.Bottom - rectangle.Top);
        }
    }
}
