/*
 * Clamps a Vector2 into a rectangle and builds a Vector2 from a WPF Rect's top-left corner or from
 * a Point.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class VectorExtensions
    {
        /// <summary>
        /// Keeps the point inside the bounds shrunk by padding on every side. For example, with
        /// bounds X 0, width 100 and padding 10, X 5 becomes 10 and X 95 becomes 90. The upper
        /// checks run last, so they win when the padding exceeds half the size.
        /// </summary>
        public static Vector2 PadToRect(this Vector2 target, Rectangle bounds, int padding)
        {

            if (target.X < (bounds.X + padding))
            {
                target.X = bounds.X + padding;
            }

            if (target.X > ((bounds.X + bounds.Width) - padding))
            {
                target.X = (bounds.X + bounds.Width) - padding;
            }

            if (target.Y < bounds.Y + padding)
            {
                target.Y = bounds.Y + padding;
            }

            if (target.Y > ((bounds.Y + bounds.Height) - padding))
            {
                target.Y = (bounds.Y + bounds.Height) - padding;
            }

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
