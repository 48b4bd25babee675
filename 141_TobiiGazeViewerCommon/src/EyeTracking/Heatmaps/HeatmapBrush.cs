using System;

namespace Tobii.GazeViewer.Common.EyeTracking.Heatmaps
{
    /// <summary>
    /// Brush to draw in heatmaps
    /// </summary>
    public class HeatmapBrush
    {
        private readonly int _radius;
        private readonly double[,] _brush;

        public HeatmapBrush(int radius)
        {
            _radius = radius;
            _brush = MakeBrush(radius);
        }

        /// <summary>
        /// The radius of the brush
        /// </summary>
        public int Radius
        {
            get { return _radius; }
        }

        /// <summary>
        /// The width of the brush
        /// </summary>
        public int Width
        {
            get { return _brush.GetLength(0); }
        }

        /// <summary>
        /// The height of the brush
        /// </summary>
        public int Height
        {
            get { return _brush.GetLength(1); }
        }

        /// <summary>
        /// Get the value of the brush at a give location.
        /// </summary>
        /// <param name="x">The x coor</param>
        /// <param name="y">The y coor</param>
        /// <returns>The double value</returns>
        public double this[int x, int y]
        {
            get { return _brush[x, y]; }
        }

        /// <summary>
        /// Create the brush.
        /// </summary>
        /// <param name="radius">The radius</param>
        /// <returns>The brush as an array of doubles</returns>
        private static double[,] MakeBrush(int radius)
        {
            // A radius of 3 gives a 7x7 square brush centred on index 3.
            int height = 2 * radius + 1;
            int center = radius;

            double[,] brush = new double[height, height];  // create the size of the brush

            // The Gaussian falls to near zero at the edge because the radius is 3.7 sigma. A
            // radius of 0 gives a sigma of 0 and a division by zero.
            var sigma = radius / 3.7;
            var doubleSigmaSquared = 2.0 * sigma * sigma;
            var inverseOfSigma = doubleSigmaSquared * Math.PI;

            double sum = 0;

            for (int x = -radius; x <= radius; x++)
            {
                for (int y = -radius; y <= radius; y++)
                {
                    // The 1/(2*pi*sigma^2) factor is cancelled by the later normalisation, so only
                    // the shape matters.
                    var value = 1.0 / inverseOfSigma * Math.Exp(-(x * x + y * y) / doubleSigmaSquared);
                    brush[center + y, center + x] = value;
                    sum += value;
                }
            }

            // Normalises the brush so its weights sum to 1, and each gaze point adds the same
            // total heat whatever the radius.
            for (int row = 0; row < height; row++)
                for (int col = 0; col < height; col++)
                {
                    brush[row, col] /= sum;
                }

            return brush;
        }
    }
}
