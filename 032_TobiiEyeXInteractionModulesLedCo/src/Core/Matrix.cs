namespace Tobii.EyeX.Interaction.Modules.LedControl
{
    /// <summary>
    /// A 3D transform of LED positions (row-vector convention, translation in M41..M43).
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14;
        public float M21, M22, M23, M24;
        public float M31, M32, M33, M34;
        public float M41, M42, M43, M44;

        public static Matrix Identity => new Matrix { M11 = 1f, M22 = 1f, M33 = 1f, M44 = 1f };

        public static Matrix CreateTranslation(float x, float y, float z)
        {
            var matrix = Identity;
            matrix.M41 = x;
            matrix.M42 = y;
            matrix.M43 = z;
            return matrix;
        }
    }
}
