using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    public static class InterpolationCurves
    {
        private const double Epsilon = 1E-12;
        /// <summary>
        /// These are shared stateless instances; each curve maps [0, 1] onto [0, 1] with 0 mapping
        /// to 0 and 1 to 1.
        /// </summary>
        public static readonly LinearCurve Linear = new LinearCurve();
        public static readonly DiscreteCurve Discrete = new DiscreteCurve();
        public static readonly EaseInCurve EaseIn = new EaseInCurve();
        public static readonly EaseOutCurve EaseOut = new EaseOutCurve();
        public static readonly EaseBothCurve EaseBoth = new EaseBothCurve();

        /// <summary>
        ///     Represents a linear interpolation curve
        /// </summary>
        public sealed class LinearCurve : ICurve
        {
            /// <summary>
            ///     Performs a linear (straight away) interpolation of duration
            /// </summary>
            /// <param name="t">The duration in terms of [0, 1].</param>
            /// <returns>The interpolation value, in [0, 1]</returns>
            public double Curve(double t)
            {
                return t;
            }
        }

        /// <summary>
        ///     Represents a discrete curve, that is, a 'step' curve. It has not intermediary value and jumps right to its goal value.
        /// </summary>
        public sealed class DiscreteCurve : ICurve
        {
            /// <summary>
            ///     Performs a discrete interpolation of duration, that is, it yields a 'step'.
            /// </summary>
            /// <param name="t">The duration in terms of [0, 1].</param>
            /// <returns>The interpolation value, in {0, 1}</returns>
            public double Curve(double t)
            {
                // Any t short of exactly 1 (within Epsilon) maps to 0, so the value jumps only at
                // the end of the segment.
                return Math.Abs(t - 1) < Epsilon ? 1.0 : 0.0;
            }
        }

        /// <summary>
        ///     Represents an easing curve that starts out fast, and ends slow.
        /// </summary>
        public sealed class EaseOutCurve : ICurve
        {
            /// <summary>
            ///     Performs easing out interpolation of duration, that starts out fast and slows down
            /// </summary>
            /// <param name="t">The duration in terms of [0, 1].</param>
            /// <returns>The interpolation value, in [0, 1]</returns>
            public double Curve(double t)
            {
                // At t = 0.5 this gives sin(pi/4), about 0.707, which is ahead of linear.
                return Math.Sin(t * Math.PI * 0.5);
            }
        }

        /// <summary>
        ///     Represents an easing curve that starts out slowly, and ends fast.
        /// </summary>
        public sealed class EaseInCurve : ICurve
        {

            /// <summary>
            ///     Performs easing in interpolation of duration, that starts out slow and speeds up
            /// </summary>
            /// <param name="t">The duration in terms of [0, 1].</param>
            /// <returns>The interpolation value, in [0, 1]</returns>
            public double Curve(double t)
            {
                // At t = 0.5 this gives 1 - cos(pi/4), about 0.293, which is behind linear.
                return (1.0 - Math.Cos(t * Math.PI * 0.5));
            }
        }

        /// <summary>
        ///     Represents an easing curve that starts out and ends slowly.
        /// </summary>
        public sealed class EaseBothCurve : ICurve
        {
            /// <summary>
            ///     Performs easing out and in on interpolation of duration, that starts out slow and speeds up, then slows down at the end.
            /// </summary>
            /// <param name="t">The duration in terms of [0, 1].</param>
            /// <returns>The interpolation value, in [0, 1]</returns>
            public double Curve(double t)
            {
                // Smoothstep: the slope is 0 at both ends and 0.5 maps to 0.5. For example, t =
                // 0.25 gives 0.15625.
                return t * t * (3.0 - 2.0 * t);
            }
        }
    }
}
