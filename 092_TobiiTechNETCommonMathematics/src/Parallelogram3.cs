namespace Tobii.Tech.NETCommon.Mathematics
{
    using System;

    /// <summary>
    /// A parallelogram in 3D space given by three corners, such as a display area in the eye
    /// tracker's millimetre space; the fourth corner is TopRight + BottomLeft - TopLeft.
    /// Equal when the corners are equal.
    /// </summary>
    public sealed class Parallelogram3 : IEquatable<Parallelogram3>
    {
        /// <summary>
        /// All three corners at the origin: no display area known. A new instance each time, as
        /// the corners can be set.
        /// </summary>
        public static Parallelogram3 Empty => new Parallelogram3(Vector3.Zero, Vector3.Zero, Vector3.Zero);

        public Parallelogram3(Vector3 topLeft, Vector3 topRight, Vector3 bottomLeft)
        {
            TopLeft = topLeft;
            TopRight = topRight;
            BottomLeft = bottomLeft;
        }

        public Vector3 TopLeft { get; set; }

        public Vector3 TopRight { get; set; }

        public Vector3 BottomLeft { get; set; }

        /// <summary>
        /// Width is the length of the top edge, height the length of the left edge.
        /// </summary>
        public Size GetSize()
        {
            return new Size(Vector3.Distance(TopLeft, TopRight), Vector3.Distance(TopLeft, BottomLeft));
        }

        public static bool operator ==(Parallelogram3 parallelogram1, Parallelogram3 parallelogram2)
        {
            return ReferenceEquals(parallelogram1, parallelogram2)
                   || (!ReferenceEquals(parallelogram1, null) && parallelogram1.Equals(parallelogram2));
        }

        public static bool operator !=(Parallelogram3 parallelogram1, Parallelogram3 parallelogram2)
        {
            return !(parallelogram1 == parallelogram2);
        }

        public bool Equals(Parallelogram3 other)
        {
            return !ReferenceEquals(other, null)
                   && TopLeft == other.TopLeft && TopRight == other.TopRight && BottomLeft == other.BottomLeft;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Parallelogram3);
        }

        public override int GetHashCode()
        {
            return (TopLeft.GetHashCode() * 397 ^ TopRight.GetHashCode()) * 397 ^ BottomLeft.GetHashCode();
        }

        public override string ToString()
        {
            return $"{{TopLeft:{TopLeft} TopRight:{TopRight} BottomLeft:{BottomLeft}}}";
        }
    }
}
