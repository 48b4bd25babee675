namespace Tobii.Tech.NETCommon.Mathematics
{
    using System;

    /// <summary>
    /// A piecewise cubic function. Segment i starts at knot i and is
    /// c0 + c1·t + c2·t² + c3·t³ with t = x - knot i; x below the first knot uses the first
    /// segment and x past the last knot the last one.
    /// </summary>
    public sealed class SplineFunction
    {
        private readonly double[] _knots;
        private readonly double[][] _coefficients;

        /// <param name="knots">Start of each segment, ascending.</param>
        /// <param name="coefficients">Per segment, the polynomial coefficients from the constant term up.</param>
        public SplineFunction(double[] knots, double[][] coefficients)
        {
            if (knots == null) throw new ArgumentNullException(nameof(knots));
            if (coefficients == null) throw new ArgumentNullException(nameof(coefficients));
            if (knots.Length == 0 || knots.Length != coefficients.Length)
            {
                throw new ArgumentException("One coefficient set is needed per knot.", nameof(coefficients));
            }

            _knots = knots;
            _coefficients = coefficients;
        }

        public double GetValue(double x)
        {
            var segment = 0;
            while (segment + 1 < _knots.Length && x >= _knots[segment + 1])
            {
                segment++;
            }

            var t = x - _knots[segment];
            var c = _coefficients[segment];
            var value = 0.0;
            for (var i = c.Length - 1; i >= 0; i--)
            {
                value = value * t + c[i];
            }

            return value;
        }
    }
}
