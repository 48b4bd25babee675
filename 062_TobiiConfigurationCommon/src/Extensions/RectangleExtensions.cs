/*
 * Converts pixel Rectangle values to a WPF Rect as is, or to a DiuRect through DiuConverter's
 * device-to-DIU transform.
 */
using System.Windows;
using Tobii.Configuration.Common.DisplayUtils;
using DiuPoint = Tobii.GazeViewer.Common.DisplayAreaHandling.DiuPoint;
using DiuSize = Tobii.GazeViewer.Common.DisplayAreaHandling.DiuSize;
using Tobii.Tech.NETCommon.Mathematics;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Tobii.Configuration.Common.Extensions
{
    public static class RectangleExtensions
    {
        public static Rect ToRect(this Rectangle rectangle)
        {
            return new Rect(new Point(rectangle.X, rectangle.Y), new Size(rectangle.Width, rectangle.Height));
        }

        public static DiuRect ToDiuRect(this Rectangle rect)
        {
            // Each call builds a fresh converter, which creates and disposes an HwndSource to read
            // the current transform.
            var diuConverter = new DiuConverter();
            return ToDiuRect(rect, diuConverter);
        }

        private static DiuRect ToDiuRect(Rectangle rect, DiuConverter diuConverter)
        {
            var upperLeftAsPoint = diuConverter.ConvertPixelToDiu(new Point(rect.Left, rect.Top));
            // Width and height go through the same transform as a point. If it only scales by 0.8,
            // a 1920x1080 rectangle at (100, 50) becomes 1536x864 at (80, 40).
            var sizeAsPoint = diuConverter.ConvertPixelToDiu(new Point(rect.Width, rect.Height));
            return new DiuRect(new DiuPoint(upperLeftAsPoint.X, upperLeftAsPoint.Y), new DiuSize(sizeAsPoint.X, sizeAsPoint.Y));
        }
    }
}
