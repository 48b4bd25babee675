namespace Tobii.Tech.NETCommon.Mathematics
{
    using System;

    /// <summary>
    /// Solves a system of linear equations by Gaussian elimination with partial pivoting.
    /// </summary>
    public static class GaussianEliminationSolver
    {
        /// <param name="augmentedRows">
        /// One row per equation: the n coefficients followed by the right-hand side. Not changed.
        /// </param>
        /// <returns>The n unknowns.</returns>
        /// <exception cref="InvalidOperationException">The system has no single solution.</exception>
        public static double[] Solve(double[][] augmentedRows)
        {
            var n = augmentedRows.Length;
            var m = new double[n][];
            for (var row = 0; row < n; row++)
            {
                if (augmentedRows[row].Length != n + 1)
                {
                    throw new ArgumentException("Each row needs n coefficients and a right-hand side.", nameof(augmentedRows));
                }

                m[row] = (double[])augmentedRows[row].Clone();
            }

            for (var column = 0; column < n; column++)
            {
                var pivot = column;
                for (var row = column + 1; row < n; row++)
                {
                    if (Math.Abs(m[row][column]) > Math.Abs(m[pivot][column]))
                    {
                        pivot = row;
                    }
                }

                if (m[pivot][column] == 0.0)
                {
                    throw new InvalidOperationException("The equations have no single solution.");
                }

                var swap = m[pivot];
                m[pivot] = m[column];
                m[column] = swap;

                for (var row = column + 1; row < n; row++)
                {
                    var factor = m[row][column] / m[column][column];
                    for (var k = column; k <= n; k++)
                    {
                        m[row][k] -= factor * m[column][k];
                    }
                }
            }

            var solution = new double[n];
            for (var row = n - 1; row >= 0; row--)
            {
                var sum = m[row][n];
                for (var k = row + 1; k < n; k++)
                {
                    sum -= m[row][k] * solution[k];
                }

                solution[row] = sum / m[row][row];
            }

            return solution;
        }
    }
}
