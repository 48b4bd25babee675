/*
 * Immutable 2D rectangle given by Min and Max corners, where the constructors reject a max below
 * min. Contains and Overlaps treat edges as inside, so touching rectangles count as overlapping.
 * ToRelative and ToAbsolute map a rectangle into and out of the unit space of a reference
 * rectangle. Transform and ComputeBounds produce the axis-aligned extent of transformed corners or
 * of any point set.
 */
using System;

namespace Tobii.JalmeTro.Interaction.Modules.LedControl
{
    public sealed class Bounds
    {
        /// <summary>
        /// Zero-size rectangle at the origin, returned by ComputeBounds when it gets no points.
        /// </summary>
        public static readonly Bounds Empty = new Bounds(0f, 0f, 0f, 0f);

        public readonly Vector2 Min;
        public readonly Vector2 Max;

        public Bounds(float minX, float minY, float maxX, float maxY) : this(new Vector2(minX, minY), new Vector2(maxX, maxY))
        {
        }

        public Bounds(Vector2 min, Vector2 max)
        {
            if (max.X < min.X || max.Y < min.Y)
                throw new ArgumentException("Invalid min/max, max bust be greater or equal to min");

            Min = min;
            Max = max;
        }

        public Vector2 Center { get { return new Vector2(Min.X + 0.5f * (Max.X - Min.X), Min.Y + 0.5f * (Max.Y - Min.Y)); } }

        public float Width
        {
            get
            {
                return Max.X - Min.X;
            }
        }

        public float Height
        {
            get
            {
                return Max.Y - Min.Y;
            }
        }

        public bool Contains(Vector2 point)
        {
            return Contains(point.X, point.Y);
        }

        public bool Contains(float x, float y)
        {
            // Inclusive on both edges, unlike the exclusive maxima of BoundingBox.
            return x >= Min.X && x <= Max.X && y >= Min.Y && y <= Max.Y;
        }

        public bool Overlaps(Bounds other)
        {
            return Min.X <= other.Max.X && Max.X >= other.Min.X && Min.Y <= other.Max.Y && Max.Y >= other.Min.Y;
        }

        public bool IsEmpty
        {
            get
            {
                // Compares the size vector Max - Min with zero, using a float.Epsilon tolerance.
                return (Max - Min).Equals(Vector2.Zero, float.Epsilon);
            }
        }

        public Bounds ToRelative(Bounds bounds)
        {
            // Expresses this rectangle as fractions of the reference one; for example, reference
            // (10,20)-(110,70) and this (35,45)-(60,70) give (0.25,0.5)-(0.5,1). A reference with
            // zero width or zero height divides by zero.
            var width = bounds.Width;
            var height = bounds.Height;

            var minX = (Min.X - bounds.Min.X) / width;
            var minY = (Min.Y - bounds.Min.Y) / height;
            var maxX = (Max.X - bounds.Min.X) / width;
            var maxY = (Max.Y - bounds.Min.Y) / height;

            return new Bounds(minX, minY, maxX, maxY);
        }

        public Bounds ToAbsolute(Bounds bounds)
        {
            // Inverse of ToRelative: the fractions are scaled by the reference size and offset by
            // its Min, so (0.25,0.5)-(0.5,1) on (10,20)-(110,70) returns (35,45)-(60,70).
            var width = bounds.Width;
            var height = bounds.Height;

            var minX = bounds.Min.X + Min.X * width;
            var minY = bounds.Min.Y + Min.Y * height;
            var maxX = bounds.Min.X + Max.X * width;
            var maxY = bounds.Min.Y + Max.Y * height;

            return new Bounds(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Width divided by height; a zero height gives an infinite or NaN ratio.
        /// </summary>
        public float AspectRatio { get { return Width / Height; } }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            return obj.GetType() == GetType() && Equals((Bounds)obj);
        }

        public bool Equals(Bounds other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Min == other.Min && Max == other.Max;
        }

        public bool Equals(Bounds other, float delta)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Min.Equals(other.Min, delta) && Max.Equals(other.Max, delta);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Min.GetHashCode() * 397) ^ Max.GetHashCode();
            }
        }

        public Bounds Transform(AffineMatrix transform)
        {
            // All four corners are needed because a rotation can move the extreme points to the
            // other two corners. The result is the axis-aligned box around the transformed
            // corners.
            var two = new[] { Min, Max, new Vector2(Min.X, Max.Y), new Vector2(Max.X, Min.Y) };
            transform.TransformPoints(two);
            return ComputeBounds(two);
        }

        public static Bounds ComputeBounds(params Vector2[] points)
        {
            // No points gives the shared Empty, and one point gives a zero-size rectangle at that
            // point; for example, (1,5) and (3,2) yield (1,2)-(3,5).
            if (points.Length == 0)
                return Empty;

            var minX = points[0].X;
            var minY = points[0].Y;
            var maxX = minX;
            var maxY = minY;

            for (int i = 1; i < points.Length; i++)
            {
                var point = points[i];

                if (point.X < minX)
                    minX = point.X;
                if (point.X > maxX)
                    maxX = point.X;

                if (point.Y < minY)
                    minY = point.Y;
                if (point.Y > maxY)
                    maxY = point.Y;
            }

            return new Bounds(minX, minY, maxX, maxY);
        }

        public override string ToString()
        {
            return new System.Text.StringBuilder().Append(GetType().Name).Append('{').Append("Min=").Append(Min).Append(", ").Append("Max=").Append(Max).Append('}').ToString();
        }
    }
}
