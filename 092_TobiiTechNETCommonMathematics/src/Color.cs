namespace Tobii.Tech.NETCommon.Mathematics
{
    /// <summary>
    /// A colour with 8-bit red, green, blue and alpha channels.
    /// </summary>
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public static Color Silver => new Color { R = 192, G = 192, B = 192, A = 255 };
    }
}
