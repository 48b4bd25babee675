/*
 * Builds a two-piece cubic spline, f on [0, q] and g from q onward, by solving eight linear
 * conditions for their eight coefficients.
 */
using System.Linq;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Tobii.EyeX.Core
{
    internal static class SplineHelper
    {
        public static Tobii.Tech.NETCommon.Mathematics.SplineFunction CreateTwoSegmentSplineFunction(double q, double p, double yq)
        {
            var qq = q * q;
            var qqq = q * qq;
            var pq = p - q;
            var pqpq = pq * pq;
            var pqpqpq = pq * pqpq;

            // Each row holds f's coefficients in powers of x, then g's in powers of (x - q), with
            // the right-hand side last. That is why g(q) is just g's constant term and g(p) uses p
            // - q. The system is singular when q is 0 or equals p.
            var coefficients =
                Tobii.Tech.NETCommon.Mathematics.GaussianEliminationSolver.Solve(
                    new[]
                    {
                        // Eq 1 : f(0) = 1
                        new[] { 1, 0, 0, 0, 0, 0, 0, 0, 1.0 },

                        // Eq 2 : f'(0) = 0
                        new[] { 0, 1, 0, 0, 0, 0, 0, 0, 0.0 },
 
                        // Eq 3 : f(q) = yq
                        new[] { 1, q, qq, qqq, 0, 0, 0, 0, yq },
 
                        // Eq 4 : g(q) = f(q)
                        new[] { 1, q, qq, qqq, -1, 0, 0, 0, 0.0 },
                        
                        // Eq 5 : f'(q) = g'(q)
                        new[] { 0, 1, 2 * q, 3 * qq, 0, -1, 0, 0, 0.0 },

                        // Eq 6 : g(p) = 0
                        new[] { 0, 0, 0, 0, 1, pq, pqpq, pqpqpq, 0.0 },

                        // Eq 7 : g'(p) = 0
                        new[] { 0, 0, 0, 0, 0, 1, 2 * pq, 3 * pqpq, 0 },

                        // Eq 8 : g''(p) = 0
                        new[] { 0, 0, 0, 0, 0, 0, 2, 6 * pq, 0 }
                    });

            // The first four solved coefficients form the piece starting at 0, and the last four
            // form the piece starting at q.
            return new Tobii.Tech.NETCommon.Mathematics.SplineFunction(new[] { 0.0, q }, new[] { coefficients.Take(4).ToArray(), coefficients.Skip(4).ToArray() });
        }
    }
}
