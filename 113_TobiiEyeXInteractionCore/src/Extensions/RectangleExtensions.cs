/*
 * Converts between the Tobii mathematics Rectangle, WPF Rect and System.Drawing.Rectangle, and
 * derives margin-adjusted rectangles and diagonals.
 */
using System;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Size = System.Windows.Size;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class RectangleExtensions
    {
        public static Rectangle NewWithMargin(this Rectangle instance, Thickness thickness)
        {
            instance.X += thickness.Left;
            instance.Y += thickness.Top;

            // X has already moved by Left, so the width changes by Right minus Left. For example,
            // width 100 with Left 10 and Right 30 gives X+10 and width 120. A negative result is
            // clamped to zero.
            var newWidth = instance.Width + (thickness.Right - thickness.Left);
            var newHeight = instance.Height + (thickness.Bottom - thickness.Top);

            instance.Width = (newWidth > 0) ? newWidth : 0;
            instance.Height = (newHeight > 0) ? newHeight : 0;

            return instance;
        }

        public static double Diagonal(this Rectangle instance)
        {
            // A 3 by 4 rectangle gives 5.
            return Math.Sqrt(Math.Pow(instance.Width, 2) + Math.Pow(instance.Height, 2));
        }

        public static Rectangle ToNewRectangle(this Rectangle target)
        {
            return new Rectangle(target.X, target.Y, target.Width, target.Height);
        }

        public static Rectangle ToMathematicsRectangle(this Rect rect)
        {
            return new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static Rect ToRect(this Rectangle rectangle)
        {
            return new Rect(new Point(rectangle.X, rectangle.Y), new Size(rectangle.Width, rectangle.Height));
        }

        public static System.Drawing.Rectangle ToSystemDrawingRectangle(this Rectangle rectangle)
        {
            // The casts truncate toward zero, so 10.7 becomes 10.
            return new System.Drawing.Rectangle((int)rectangle.X, (int)rectangle.Y, (int)rectangle.Width, (int)rectangle.Height);
        }
    }
}
