/*
 * Adjusts mathematics-library rectangles and converts between them, WPF Rect and
 * System.Drawing.Rectangle. It also provides a margin helper and a diagonal length.
 */
using System;
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Size = System.Windows.Size;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class RectangleExtensions
    {
        public static Rectangle NewWithMargin(this Rectangle instance, Thickness thickness)
        {
            instance.X += thickness.Left;
            instance.Y += thickness.Top;
            // Width changes by Right minus Left while X moves by Left. For example, X=10 and
            // Width=100 with Left=5 and Right=5 gives X=15 and Width=100. Negative sizes are
            // clamped to zero.
            var newWidth = instance.Width + (thickness.Right - thickness.Left);
            var newHeight = instance.Height + (thickness.Bottom - thickness.Top);
            instance.Width = newWidth > 0? newWidth : 0;
            instance.Height = newHeight > 0 ? newHeight : 0;
            return instance;
        }

        public static double Diagonal(this Rectangle instance)
        {
            // Pythagoras on width and height, e.g. 3 by 4 gives 5.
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
            // The int casts truncate toward zero, e.g. 10.7 becomes 10, so fractional positions
            // and sizes are lost.
            return new System.Drawing.Rectangle((int)rectangle.X, (int)rectangle.Y, (int)rectangle.Width, (int)rectangle.Height);
        }
    }
}
