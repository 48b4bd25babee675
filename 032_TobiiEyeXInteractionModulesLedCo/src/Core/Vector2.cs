using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    /// <summary>
    /// A point or direction in the plane of the LED drawing surface.
    /// </summary>
    public struct Vector2 : IEquatable<Vector2>
    {
        public static readonly Vector2 Zero = new Vector2(0f, 0f);
        public static readonly Vector2 UnitScale = new Vector2(1f, 1f);
        public static readonly Vector2 NaN = new Vector2(float.NaN, float.NaN);

        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public bool IsNaN => float.IsNaN(X) || float.IsNaN(Y);

        public float Magnitude => (float)Math.Sqrt(X * X + Y * Y);

        public float DotProduct(Vector2 other) => X * other.X + Y * other.Y;

        /// <summary>
        /// The z component of the 3D cross product: positive when other turns counter-clockwise
        /// from this.
        /// </summary>
        public float CrossProduct(Vector2 other) => X * other.Y - Y * other.X;

        /// <summary>
        /// Scales this vector in place to length 1; a zero vector stays zero.
        /// </summary>
        public void Normalize()
        {
            var magnitude = Magnitude;
            if (magnitude > 0f)
            {
                X /= magnitude;
                Y /= magnitude;
            }
        }

        public bool Equals(Vector2 other, float delta) => Math.Abs(X - other.X) <= delta && Math.Abs(Y - other.Y) <= delta;

        public static Vector2 Lerp(Vector2 from, Vector2 to, double fraction)
        {
            return new Vector2((float)(from.X + (to.X - from.X) * fraction), (float)(from.Y + (to.Y - from.Y) * fraction));
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 a) => new Vector2(-a.X, -a.Y);
        public static Vector2 operator *(Vector2 a, float s) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator *(float s, Vector2 a) => new Vector2(a.X * s, a.Y * s);
        public static Vector2 operator /(Vector2 a, float s) => new Vector2(a.X / s, a.Y / s);
        public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
        public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

        /// <summary>
        /// NaN components compare equal to NaN, so Vector2.NaN equals itself.
        /// </summary>
        public bool Equals(Vector2 other) => X.Equals(other.X) && Y.Equals(other.Y);
        public override bool Equals(object obj) => obj is Vector2 other && Equals(other);
        public override int GetHashCode() => (X.GetHashCode() * 397) ^ Y.GetHashCode();
        public override string ToString() => $"({X}, {Y})";
    }
}
