/*
 * Geometry helpers for WPF Rect values, plus conversions between rectangle types. Because Rect is
 * a value type, the centering, inflating, margin, adjust and constrain helpers return a modified
 * copy. SetCenter is the exception and updates the caller's Rect through ref. Distance returns the
 * gap between two rectangles, zero when they overlap. The conversions copy X, Y, Width and Height
 * field by field.
 */
using System.Windows;
using Tobii.Tech.NETCommon.Mathematics;
using Size = System.Windows.Size;

using TRect = Tobii.Tech.NETCommon.Mathematics.Rectangle;
using Point = System.Windows.Point;
using ClientRect = Tobii.Interaction.Client.Rect;
using InteractionRectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class RectExtensions
    {
        public static Point Center(this Rect instance)
        {
            return new Point(
                instance.X + instance.Width / 2,
                instance.Y + instance.Height / 2);
        }

        public static void SetCenter(ref Rect rect, Point newCenterPoint)
        {
            // Rect.Empty has infinite coordinates and cannot have its position set, so it is left
            // as is.
            if (rect != Rect.Empty)
            {
                rect.X = newCenterPoint.X - rect.Width / 2;
                rect.Y = newCenterPoint.Y - rect.Height / 2;
            }
        }

        public static double Area(this Rect instance)
        {
            return instance.Width * instance.Height;
        }

        public static Rect NewFromCenter(Point centerPoint, Size size)
        {
            return new Rect(
                new Point(centerPoint.X - size.Width / 2, centerPoint.Y - size.Height / 2),
                size);
        }

        public static Rect NewInflated(this Rect instance, double inflationFactor)
        {
            // Rect.Empty cannot be inflated, so it is returned unchanged.
            if (instance == Rect.Empty) return instance;
            // Each side grows by half the size change. Example: width 10 and factor 2 give (20 -
            // 10) / 2 = 5 per side, so the width becomes 20 with the center unchanged; a factor
            // below 1 shrinks the rect.
            instance.Inflate((instance.Width * inflationFactor - instance.Width) / 2, (instance.Height * inflationFactor - instance.Height) / 2);
            return instance;
        }

        public static Rect NewInflated(this Rect instance, double width, double height)
        {
            if (instance == Rect.Empty) return instance;
            Rect result = instance;
            // Inflate applies the width amount to both left and right and the height amount to
            // both top and bottom, so each dimension grows by twice its amount.
            result.Inflate(width, height);
            return result;
        }

        /// <summary>
        /// Returns a new Rect in which the inputted thickness has been subtracted from each side.
        /// </summary>
        public static Rect NewWithMargin(this Rect instance, Thickness thickness)
        {
            instance.X += thickness.Left;
            instance.Y += thickness.Top;
            // Width and height are floored at 0. Example: width 10 with left 4 and right 8 gives
            // max(0, -2) = 0, while X still moves right by 4.
            instance.Width = System.Math.Max(0, instance.Width - thickness.Right - thickness.Left);
            instance.Height = System.Math.Max(0, instance.Height - thickness.Bottom - thickness.Top);
            return instance;
        }

        public static Rect NewAdjusted(this Rect instance, double x1, double y1, double x2, double y2)
        {
            var topLeft = new Point(instance.Left + x1, instance.Top + y1);
            var bottomRight = new Point(instance.Right + x2, instance.Bottom + y2);
            // The two-point constructor spans both corners, so if the offsets make them cross they
            // are swapped instead of producing a negative size.
            return new Rect(topLeft, bottomRight);
        }

        /// <summary>
        /// Constrains the inner Rect inside the outer Rect.
        /// Resizes inner if inner is bigger than outer.
        /// </summary>
        /// <param name="instance">The inner rect, can be resized</param>
        /// <param name="outerRect">The outer rect, will never be resized</param>
        /// <returns>The resulting inner rect</returns>
        public static Rect ConstrainInRect(this Rect instance, Rect outerRect)
        {
            // Size is clamped first so the position adjustments below can fit the inner rect
            // inside the outer one.
            if (instance.Width > outerRect.Width)
            {
                instance.Width = outerRect.Width;
            }

            if (instance.Height > outerRect.Height)
            {
                instance.Height = outerRect.Height;
            }

            // Example: outer (0, 0, 100, 100) and inner X 90 with width 20: the width fits and X
            // is neither left of 0 nor past 100, but Right is 110, so X becomes 100 - 20 = 80.
            if (instance.X < outerRect.X)
            {
                instance.X = outerRect.X;
            }
            else if (instance.X > outerRect.Right)
            {
                instance.X = outerRect.Right - instance.Width;
            }
            else if (instance.Right > outerRect.Right)
            {
                instance.X = outerRect.Right - instance.Width;
            }

            if (instance.Y < outerRect.Y)
            {
                instance.Y = outerRect.Y;
            }
            else if (instance.Y > outerRect.Bottom)
            {
                instance.Y = outerRect.Bottom - instance.Height;
            }
            else if (instance.Bottom > outerRect.Bottom)
            {
                instance.Y = outerRect.Bottom - instance.Height;
            }

            return instance;
        }

        /// <summary>
        /// https://stackoverflow.com/a/4978733
        /// </summary>
        /// <param name="a">Rectangle</param>
        /// <param name="b">Rectangle</param>
        /// <returns>The smallest distance between these two rectangles.</returns>
        public static double Distance(this Rect a, Rect b)
        {
            // The X ranges overlap, using strict comparisons so touching edges do not count; the
            // distance is then vertical unless the Y ranges overlap too.
            if (a.X < b.Right && b.X < a.Right)
            {
                if (a.Y < b.Bottom && b.Y < a.Bottom)
                {
                    //Rectangles overlap!
                    return 0;
                }

                if (a.Y > b.Y)
                {
                    return a.Y - b.Bottom;
                }

                return b.Y - a.Bottom;
            }

            // Only the Y ranges overlap, so the distance is the horizontal gap; edges that touch
            // give 0.
            if (a.Y < b.Bottom && b.Y < a.Bottom)
            {
                if (a.X > b.X)
                {
                    return a.X - b.Right;
                }

                return b.X - a.Right;
            }

            // Neither range overlaps, so the distance is measured between the nearest corners.
            // Example: a (0, 0, 10, 10) and b (20, 30, 5, 5) reach the last return, giving
            // sqrt(10² + 20²) ≈ 22.36.
            if (a.X > b.X)
            {
                //test A's TopLeft against B's BottomRight
                if (a.Y > b.Y)
                {
                    return Distance(a.X, a.Y, b.Right, b.Bottom);
                }

                return Distance(a.X, a.Bottom, b.Right, b.Y);
            }

            //test A's BottomRight against B's TopLeft
            if (a.Y > b.Y)
            {
                return Distance(a.Right, a.Y, b.X, b.Bottom);
            }

            return Distance(a.Right, a.Bottom, b.X, b.Y);
        }

        public static ClientRect ToEyeXRect(this Rect rect)
        {
            return new ClientRect
                       {
                           X = rect.X,
                           Y = rect.Y,
                           Width = rect.Width,
                           Height = rect.Height
                       };
        }

        public static InteractionRectangle ToEyeXRectangle(this Rect rect)
        {
            return new InteractionRectangle
            {
                X = rect.X,
                Y = rect.Y,
                Width = rect.Width,
                Height = rect.Height
            };
        }

        public static InteractionRectangle ToEyeXRect(this TRect rect)
        {
            return new InteractionRectangle
            {
                X = rect.X,
                Y = rect.Y,
                Width = rect.Width,
                Height = rect.Height
            };
        }

        public static TRect ToRectangle(this ClientRect rect)
        {
            return new TRect
                {
                    X = rect.X,
                    Y = rect.Y,
                    Width = rect.Width,
                    Height = rect.Height
                };
        }

        public static TRect ToRectangle(this InteractionRectangle rect)
        {
            return new TRect
            {
                X = rect.X,
                Y = rect.Y,
                Width = rect.Width,
                Height = rect.Height
            };
        }

        /// <summary>
        /// Euclidean distance between two points, used for the corner cases of Distance.
        /// </summary>
        private static double Distance(double x1, double y1, double x2, double y2)
        {
            return System.Math.Sqrt(System.Math.Pow(x1 - x2, 2) + System.Math.Pow(y1 - y2, 2));
        }
    }
}
