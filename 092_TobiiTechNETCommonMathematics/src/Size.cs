namespace Tobii.Tech.NETCommon.Mathematics
{
    using System;

    /// <summary>
    /// A width and a height, in pixels or millimetres.
    /// </summary>
    public struct Size : IEquatable<Size>
    {
        public double Width;
        public double Height;

        public static readonly Size Empty = new Size();

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public bool IsEmpty => Width <= 0 || Height <= 0;

        public Vector2 ToVector2()
        {
            return new Vector2(Width, Height);
        }

        public static bool operator ==(Size size1, Size size2)
        {
            return size1.Width == size2.Width && size1.Height == size2.Height;
        }

        public static bool operator !=(Size size1, Size size2)
        {
            return !(size1 == size2);
        }

        public bool Equals(Size other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            return obj is Size other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Width.GetHashCode() * 397 ^ Height.GetHashCode();
        }

        public override string ToString()
        {
            return $"{{Width:{Width} Height:{Height}}}";
        }
    }
}
