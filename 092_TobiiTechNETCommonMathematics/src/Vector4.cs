namespace Tobii.Tech.NETCommon.Mathematics
{
    /// <summary>
    /// A four-dimensional vector of doubles, used for homogeneous coordinates and matrix rows and
    /// columns.
    /// </summary>
    public struct Vector4
    {
        public double X;
        public double Y;
        public double Z;
        public double W;

        public Vector4(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public Vector4(Vector3 value, double w) : this(value.X, value.Y, value.Z, w)
        {
        }

        public static double Dot(Vector4 vector1, Vector4 vector2)
        {
            return vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z + vector1.W * vector2.W;
        }
    }
}
