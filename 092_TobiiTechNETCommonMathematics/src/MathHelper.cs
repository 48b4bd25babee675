namespace Tobii.Tech.NETCommon.Mathematics
{
    using System;

    /// <summary>
    /// Scalar helpers shared by the vector types and the filters.
    /// </summary>
    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;

        /// <summary>
        /// Tolerance of <see cref="Approximately"/>.
        /// </summary>
        private const double Epsilon = 1e-6;

        public static bool Approximately(double a, double b)
        {
            return Math.Abs(a - b) < Epsilon;
        }

        public static double Clamp(double value, double min, double max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static double Clamp01(double value)
        {
            return Clamp(value, 0.0, 1.0);
        }

        /// <summary>
        /// a at t = 0, b at t = 1; t is not clamped.
        /// </summary>
        public static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Like <see cref="Lerp"/> but exact at t = 1, at the cost of one more multiplication.
        /// </summary>
        public static double LerpPrecise(double a, double b, double t)
        {
            return (1.0 - t) * a + t * b;
        }

        public static double ToRadians(double degrees)
        {
            return degrees * (Math.PI / 180.0);
        }

        /// <summary>
        /// e^x as (1 + x/1024)^1024, ten squarings instead of a call to Math.Exp; within about
        /// 0.1 % of e^x for |x| up to 1 and tending to 0 for large negative x.
        /// </summary>
        public static double FastExp(double x)
        {
            var result = 1.0 + x / 1024.0;
            if (result <= 0.0)
            {
                return 0.0;
            }

            for (var i = 0; i < 10; i++)
            {
                result *= result;
            }

            return result;
        }

        public static double Abs(double value) => Math.Abs(value);

        public static double Acos(double value) => Math.Acos(value);

        public static double Cos(double value) => Math.Cos(value);

        public static double Sin(double value) => Math.Sin(value);

        public static double Tan(double value) => Math.Tan(value);

        public static double Floor(double value) => Math.Floor(value);

        public static double Exp(double value) => Math.Exp(value);

        public static double Pow(double x, double y) => Math.Pow(x, y);

        public static double Sqrt(double value) => Math.Sqrt(value);

        public static double Max(double a, double b) => Math.Max(a, b);

        public static double Min(double a, double b) => Math.Min(a, b);
    }
}
