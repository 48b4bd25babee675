/*
 * Vector2 helpers that clamp a point into a rectangle shrunk by a padding, and that take a Rect's
 * top-left corner or a WPF Point as a Vector2.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class VectorExtensions
    {
        public static Vector2 PadToRect(this Vector2 target, Rectangle bounds, int padding)
        {
            // Lower bounds are applied before upper bounds, so when the padding exceeds half the
            // size the upper bound wins. Example: X 0, width 10 and padding 6 move X from 3 to 6,
            // then to 4.
            if (target.X < bounds.X + padding) { target.X = bounds.X + padding; }
            if (target.X > bounds.X + bounds.Width - padding) { target.X = bounds.X + bounds.Width - padding; }

            if (target.Y < bounds.Y + padding) { target.Y = bounds.Y + padding; }
            if (target.Y > bounds.Y + bounds.Height - padding) { target.Y = bounds.Y + bounds.Height - padding; }

            return target;
        }

        public static Vector2 ToVector2(this Rect rect)
        {
            return new Vector2(rect.X, rect.Y);
        }

        public static Vector2 ToVector2(this Point point)
        {
            return new Vector2(point.X, point.Y);
        }
    }
}
