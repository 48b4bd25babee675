using System;
using Tobii.EyeX.Interaction.Modules.LedControl.Drawing;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    public static class Interpolation
    {
        private const double Epsilon = 1E-12;

        /// <summary>
        ///     Discrete interpolation between <paramref name="min"/> and <paramref name="max"/>. Yields <paramref name="max"/> only
        ///     when the <paramref name="fraction"/> is within <see cref="Epsilon"/> of 1, otherwise <paramref name="min"/>.
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static bool Lerp(bool min, bool max, double fraction)
        {
            // Booleans cannot blend, so the value switches to max only when fraction is
            // essentially 1.
            return Math.Abs(fraction - 1.0f) < Epsilon
                        ? max
                        : min;
        }

        /// <summary>
        ///    Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static double Lerp(double min, double max, double fraction)
        {
            return min + (max - min) * fraction;
        }

        /// <summary>
        ///     Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static float Lerp(float min, float max, double fraction)
        {
            return (float)(min + (max - min) * fraction);
        }

        /// <summary>
        ///     Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static byte Lerp(byte min, byte max, double fraction)
        {
            // max - min is computed as int, so a decreasing range works. For example, 200 to 100
            // at 0.5 gives 200 + (-50), which is 150.
            return (byte)(min + Math.Round((max - min) * fraction));
        }

        /// <summary>
        ///     Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static short Lerp(short min, short max, double fraction)
        {
            return (short)(min + Math.Round((max - min) * fraction));
        }

        /// <summary>
        ///     Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static int Lerp(int min, int max, double fraction)
        {
            // Only the delta is rounded, so the result is exact at fraction 0. The difference can
            // overflow int for extreme ranges.
            return min + (int)Math.Round((max - min) * fraction);
        }

        /// <summary>
        ///     Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static uint Lerp(uint min, uint max, double fraction)
        {
            // The difference is computed as long, so decreasing ranges interpolate as expected
            // as well.
            return (uint)(min + (long)Math.Round(((long)max - min) * fraction));
        }

        /// <summary>
        ///     Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static long Lerp(long min, long max, double fraction)
        {
            return min + (long)Math.Round((max - min) * fraction);
        }

        /// <summary>
        ///     Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static ulong Lerp(ulong min, ulong max, double fraction)
        {
            // The smaller value is subtracted from the larger, so decreasing ranges work as well.
            return max >= min ? min + (ulong)Math.Round((max - min) * fraction) : min - (ulong)Math.Round((min - max) * fraction);
        }

        /// <summary>
        ///     Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static Color Lerp(Color min, Color max, double fraction)
        {
            return Color.Lerp(min, max, fraction);
        }

        /// <summary>
        ///     Linear interpolation between <paramref name="min"/> and <paramref name="max"/>
        /// </summary>
        /// <param name="min">The start value</param>
        /// <param name="max">The target value</param>
        /// <param name="fraction">The interpolation parameter, in [0, 1]</param>
        /// <returns>Some value in range [<paramref name="min"/>, <paramref name="max"/>]</returns>
        public static Vector2 Lerp(Vector2 min, Vector2 max, double fraction)
        {
            return Vector2.Lerp(min, max, fraction);
        }
    }
}
