/*
 * Converts colors between byte channels and four-float arrays in R, G, B, A order. Each channel is
 * scaled between 0–255 and 0–1 so colors can pass through the native float API.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.TrackingDevice.GazeTrace
{
    public static class ColorExtensions
    {
        public static float[] ToFloats(this Color color)
        {
            return new float[] { color.R.ToFloat(), color.G.ToFloat(), color.B.ToFloat(), color.A.ToFloat() };
        }

        /// <summary>
        /// Reads only the first four elements, so a shorter array throws IndexOutOfRangeException.
        /// </summary>
        public static Color ToColor(this float[] data)
        {
            return new Color
            {
                R = data[0].ToByte(),
                G = data[1].ToByte(),
                B = data[2].ToByte(),
                A = data[3].ToByte()
            };
        }

        public static float ToFloat(this byte component)
        {
            return component / 255f;
        }

        /// <summary>
        /// Convert.ToInt32 rounds midpoints to even, and the result is then clamped to 0–255. For
        /// example, 0.5f gives 127.5, which rounds to 128, and 1.2f gives 306, which clamps to 255.
        /// </summary>
        public static byte ToByte(this float component)
        {
            var intValue = System.Convert.ToInt32((component * 255f));
            if (intValue < 0)
                intValue = 0;
            if (intValue > 0xff)
                intValue = 0xff;
            return System.Convert.ToByte(intValue);
        }
    }
}
