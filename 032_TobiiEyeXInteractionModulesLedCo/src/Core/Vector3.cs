using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    /// <summary>
    /// A point in the device's LED space in millimetres: X runs left to right, Y up from the
    /// keyboard deck and Z across the deck.
    /// </summary>
    public struct Vector3
    {
        public static readonly Vector3 Up = new Vector3 { Y = 1f };

        public float X;
        public float Y;
        public float Z;

        /// <summary>
        /// The point seen along the normal: the axis the normal mostly points along is dropped and
        /// the other two, in X, Y, Z order, give the plane's coordinates. Up gives (X, Z).
        /// </summary>
        public Vector2 Project(Vector3 planeNormal)
        {
            float nx = Math.Abs(planeNormal.X), ny = Math.Abs(planeNormal.Y), nz = Math.Abs(planeNormal.Z);
            if (nx >= ny && nx >= nz)
            {
                return new Vector2(Y, Z);
            }

            return ny >= nz ? new Vector2(X, Z) : new Vector2(X, Y);
        }

        /// <summary>
        /// The point times the matrix (row vector on the left, translation in the fourth row).
        /// </summary>
        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3
            {
                X = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                Y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                Z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43
            };
        }

        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
