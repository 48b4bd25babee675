/*
 * Four sampling layouts over a rectangle: the center only, the center plus weighted corners, a
 * full grid, and the checkerboard half of that grid. Each layout stops at the first point that
 * fails to map into shape space.
 */
namespace Tobii.EyeX.Interaction.Modules.LedControl.Drawing
{
    public sealed class SinglePointSamplePattern : SamplePatternBase
    {
        public SinglePointSamplePattern(IShape shape) : base(shape)
        {
        }

        /// <summary>
        /// Takes a single center sample, so the coverage is either 0 or 1.
        /// </summary>
        protected override bool SampleInternal(Bounds bounds)
        {
            return SamplePoint(bounds.Center);
        }
    }

    public sealed class BoxSamplePattern : SamplePatternBase
    {
        public BoxSamplePattern(IShape shape) : base(shape)
        {
        }

        protected override bool SampleInternal(Bounds bounds)
        {
            // The center has weight 1/4 and each corner 1/16, a total of 1/2; e.g. the center and
            // two corners inside give (1/4 + 1/8) / (1/2) = 0.75 coverage. The && chain skips the
            // remaining corners after a failed point.
            return
                SamplePoint(bounds.Center, 1f / 4) &&
                SamplePoint(bounds.Min, 1f / 16) &&
                SamplePoint(bounds.Max, 1f / 16) &&
                SamplePoint(new Vector2(bounds.Min.X, bounds.Max.Y), 1f / 16) &&
                SamplePoint(new Vector2(bounds.Max.X, bounds.Min.Y), 1f / 16);
        }
    }

    public sealed class GridSamplePattern : SamplePatternBase
    {
        private readonly float _densityX;
        private readonly float _densityY;

        public GridSamplePattern(IShape shape, float densityX, float densityY) : base(shape)
        {
            _densityX = densityX;
            _densityY = densityY;
        }

        protected override bool SampleInternal(Bounds bounds)
        {
            // This equals floor(height / density) + 1 rows; e.g. height 10 and density 3 give 4
            // rows spanning 9. y0 then sits 0.5 in from Min, which centers the grid.
            double numRows = System.Math.Floor(bounds.Height * 0.5d / _densityY * 2) + 1;
            double numCols = System.Math.Floor(bounds.Width * 0.5d / _densityX * 2) + 1;
            float x0 = (float)(bounds.Min.X + (bounds.Width - (numCols - 1) * _densityX) * 0.5d);
            float y0 = (float)(bounds.Min.Y + (bounds.Height - (numRows - 1) * _densityY) * 0.5d);
            for (int i = 0; i < numRows; i++)
            {
                float y = y0 + i * _densityY;
                for (int j = 0; j < numCols; j++)
                {
                    float x = x0 + j *_densityX;
                    // On failure the counters keep the points sampled so far.
                    if (!SamplePoint(new Vector2(x, y), 1))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }

    public class DiamondSamplePattern : SamplePatternBase
    {
        private readonly float _densityX;
        private readonly float _densityY;

        public DiamondSamplePattern(IShape shape, float densityX, float densityY) : base(shape)
        {
            _densityX = densityX;
            _densityY = densityY;
        }

        protected override bool SampleInternal(Bounds bounds)
        {
            // Rows, columns and centering are computed exactly as in GridSamplePattern.
            double numRows = System.Math.Floor(bounds.Height * 0.5d / _densityY * 2) + 1;
            double numCols = System.Math.Floor(bounds.Width * 0.5d / _densityX * 2) + 1;
            float x0 = (float)(bounds.Min.X + (bounds.Width - (numCols - 1) * _densityX) * 0.5d);
            float y0 = (float)(bounds.Min.Y + (bounds.Height - (numRows - 1) * _densityY) * 0.5d);
            for (int i = 0; i < numRows; i++)
            {
                float y = y0 + i * _densityY;
                for (int j = 0; j < numCols; j++)
                {
                    // Only cells where i + j is even are sampled, so a 3 by 3 grid yields 5
                    // points.
                    if ((j + i) % 2 == 0)
                    {
                        float x = x0 + j *_densityX;
                        if (!SamplePoint(new Vector2(x, y), 1))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
    }
}
