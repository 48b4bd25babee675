/*
 * Geometry helpers for points: scaling relative coordinates to a screen size and measuring
 * Euclidean distances. The library Point and System.Drawing.Point share one distance formula.
 */
using System;
using System.Drawing;

namespace Briteza.Shared.Common.Utilities.Extensions
{
    public static class PointExtensions
    {
        /// <summary>
        /// Relative (0.5, 0.25) on bounds of 1920 by 1080 gives (960, 270).
        /// </summary>
        public static Structures.Point ToPointOnScreen(this Structures.Point point, Structures.Rectangle screenBounds)
        {
            //Point is in relative units. Use screen bounds to create point on screen.
            return new Structures.Point(screenBounds.Width * point.X, screenBounds.Height * point.Y);
        }

        public static double DistanceToOrigin(this Structures.Point point)
        {
            return Math.Sqrt(point.X * point.X + point.Y * point.Y);
        }

        public static double DistanceTo(this Structures.Point a, Structures.Point b)
        {
            return DistanceBetweenPoints(a.X, a.Y, b.X, b.Y);
        }

        /// <summary>
        /// The integer coordinates widen to double, so (0, 0) to (3, 4) returns exactly 5.0.
        /// </summary>
        public static double DistanceTo(this System.Drawing.Point a, System.Drawing.Point b)
        {
            return DistanceBetweenPoints(a.X, a.Y, b.X, b.Y);
        }

        private static double DistanceBetweenPoints(double x1, double y1, double x2, double y2)
        {
            var dx = x1 - x2;
            var dy = y1 - y2;
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
