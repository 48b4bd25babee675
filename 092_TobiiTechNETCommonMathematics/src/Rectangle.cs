namespace Tobii.Tech.NETCommon.Mathematics
{
    using System;
    using System.Windows;

    /// <summary>
    /// An axis-aligned rectangle of doubles with Y growing downwards, as on screen. Edges belong
    /// to the rectangle: a point on the right or bottom edge is contained and rectangles that only
    /// touch intersect. A rectangle without area is empty; it contains and intersects nothing.
    /// </summary>
    public struct Rectangle : IEquatable<Rectangle>
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;

        /// <summary>
        /// The same as new Rectangle(): a union starting from it takes the other rectangle.
        /// </summary>
        public static readonly Rectangle Empty = new Rectangle();

        /// <summary>
        /// A rectangle that contains every finite point in practical use.
        /// </summary>
        public static readonly Rectangle Max = new Rectangle(double.MinValue / 2, double.MinValue / 2, double.MaxValue, double.MaxValue);

        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public Rectangle(Vector2 topLeft, Vector2 bottomRight)
            : this(topLeft.X, topLeft.Y, bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y)
        {
        }

        public Rectangle(Vector2 topLeft, Size size) : this(topLeft.X, topLeft.Y, size.Width, size.Height)
        {
        }

        /// <summary>
        /// Copies the rect; Rect.Empty becomes <see cref="Empty"/>.
        /// </summary>
        public Rectangle(Rect rect)
        {
            this = rect.IsEmpty ? Empty : new Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public double Left => X;

        public double Top => Y;

        public double Right => X + Width;

        public double Bottom => Y + Height;

        public Vector2 TopLeft => new Vector2(Left, Top);

        public Vector2 TopRight => new Vector2(Right, Top);

        public Vector2 BottomLeft => new Vector2(Left, Bottom);

        public Vector2 BottomRight => new Vector2(Right, Bottom);

        public Vector2 Center => new Vector2(X + Width / 2, Y + Height / 2);

        public Size Size => new Size(Width, Height);

        public double Area => Width * Height;

        public bool IsEmpty => Width <= 0 || Height <= 0;

        public bool Contains(Vector2 point)
        {
            return !IsEmpty && ContainsNoEmptyCheck(ref point);
        }

        /// <summary>
        /// <see cref="Contains(Vector2)"/> for callers that know the rectangle is not empty.
        /// </summary>
        public bool ContainsNoEmptyCheck(ref Vector2 point)
        {
            return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
        }

        public bool Contains(Rectangle rectangle)
        {
            return !IsEmpty && !rectangle.IsEmpty
                   && rectangle.Left >= Left && rectangle.Right <= Right
                   && rectangle.Top >= Top && rectangle.Bottom <= Bottom;
        }

        public bool IntersectsWith(Rectangle rectangle)
        {
            return !IsEmpty && !rectangle.IsEmpty
                   && rectangle.Left <= Right && rectangle.Right >= Left
                   && rectangle.Top <= Bottom && rectangle.Bottom >= Top;
        }

        /// <summary>
        /// Shrinks this rectangle to the overlap with <paramref name="rectangle"/>, or makes it
        /// <see cref="Empty"/> when they do not intersect.
        /// </summary>
        public void Intersection(Rectangle rectangle)
        {
            if (!IntersectsWith(rectangle))
            {
                this = Empty;
                return;
            }

            var left = Math.Max(Left, rectangle.Left);
            var top = Math.Max(Top, rectangle.Top);
            this = new Rectangle(left, top, Math.Min(Right, rectangle.Right) - left, Math.Min(Bottom, rectangle.Bottom) - top);
        }

        /// <summary>
        /// Grows this rectangle to the smallest one holding both; an empty side is ignored.
        /// </summary>
        public void Union(Rectangle rectangle)
        {
            if (rectangle.IsEmpty)
            {
                return;
            }

            if (IsEmpty)
            {
                this = rectangle;
                return;
            }

            var left = Math.Min(Left, rectangle.Left);
            var top = Math.Min(Top, rectangle.Top);
            this = new Rectangle(left, top, Math.Max(Right, rectangle.Right) - left, Math.Max(Bottom, rectangle.Bottom) - top);
        }

        public void Offset(double offsetX, double offsetY)
        {
            X += offsetX;
            Y += offsetY;
        }

        /// <summary>
        /// Moves every edge outwards by the given amounts (inwards when negative), keeping the
        /// center; the size never goes below zero.
        /// </summary>
        public void Inflate(double width, double height)
        {
            X -= width;
            Y -= height;
            Width = Math.Max(0, Width + 2 * width);
            Height = Math.Max(0, Height + 2 * height);
        }

        public static Rectangle Inflate(Rectangle rectangle, double width, double height)
        {
            rectangle.Inflate(width, height);
            return rectangle;
        }

        /// <summary>
        /// A negative size, which Rect cannot hold, becomes Rect.Empty.
        /// </summary>
        public static implicit operator Rect(Rectangle rectangle)
        {
            return rectangle.Width < 0 || rectangle.Height < 0
                ? Rect.Empty
                : new Rect(rectangle.X, rectangle.Y, rectangle.Width, rectangle.Height);
        }

        public static implicit operator Rectangle(Rect rect)
        {
            return new Rectangle(rect);
        }

        public static bool operator ==(Rectangle rectangle1, Rectangle rectangle2)
        {
            return rectangle1.X == rectangle2.X && rectangle1.Y == rectangle2.Y
                   && rectangle1.Width == rectangle2.Width && rectangle1.Height == rectangle2.Height;
        }

        public static bool operator !=(Rectangle rectangle1, Rectangle rectangle2)
        {
            return !(rectangle1 == rectangle2);
        }

        public bool Equals(Rectangle other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Rectangle other && Equals(other);
        }

        public override int GetHashCode()
        {
            return ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Width.GetHashCode()) * 397 ^ Height.GetHashCode();
        }

        public override string ToString()
        {
            return $"{{X:{X} Y:{Y} Width:{Width} Height:{Height}}}";
        }
    }
}
