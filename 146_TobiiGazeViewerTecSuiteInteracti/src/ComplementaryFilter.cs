namespace Tobii.GazeViewer.TecSuiteInteraction
{
    using System;
    using System.Windows;

    using Tobii.GazeViewer.Common.Settings;

    /// <summary>
    /// A complementary filter applied to the gaze point. The filter reduces jittering in the output.
    /// </summary>
    public sealed class ComplementaryFilter : ILowPassFilter
    {
        /// <summary>
        /// Holds the last filtered output, not the last raw input, so smoothing compounds from
        /// sample to sample; it starts at (0,0).
        /// </summary>
        private Point _previous;

        private double _strength;

        private double _threshold;

        /// <summary>
        /// Initializes a new instance of the <see cref="ComplementaryFilter"/> class.
        /// </summary>
        public ComplementaryFilter()
        {
            // Both settings pass through the clamping setters, so stored values outside 0 to 1 are
            // pulled into that range.
            this.Strength = SettingsStore.Instance.GetValueOrDefault<double>(GazeViewerSettings.LowPassFilterStrength);
            this.Threshold = SettingsStore.Instance.GetValueOrDefault<double>(GazeViewerSettings.LowPassFilterThreshold);
        }

        /// <summary>
        /// Gets or sets the filter strength.
        /// </summary>
        public double Strength
        {
            get
            {
                return this._strength;
            }

            set
            {
                this._strength = value;

                // Clamp value between 0 and 1
                this._strength = Math.Min(this._strength, 1.0);
                // Min then Max clamps to [0,1]; a NaN input passes through both unchanged.
                this._strength = Math.Max(this._strength, 0.0);
            }
        }

        /// <summary>
        /// Gets or sets the filter threshold.
        /// </summary>
        public double Threshold
        {
            get
            {
                return this._threshold;
            }

            set
            {
                this._threshold = value;

                // Clamp value between 0 and 1
                this._threshold = Math.Min(this._threshold, 1.0);
                // A threshold of 0 makes diff < Threshold always false, so the factor is 0 and no
                // smoothing is applied.
                this._threshold = Math.Max(this._threshold, 0.0);
            }
        }

        /// <summary>
        /// Filter an input point and return the filtered value.
        /// </summary>
        /// <param name="input">The input point to be filtered.</param>
        /// <returns>A filtered point.</returns>
        public Point Filter(Point input)
        {
            double diffX = Math.Abs(input.X - this._previous.X);
            double diffY = Math.Abs(input.Y - this._previous.Y);

            // The factor falls linearly from 1 at no movement to 0 at the threshold, so large
            // jumps pass through unfiltered. For example, with threshold 0.1 and diff 0.025 the
            // factor is 0.75.
            double factorX = (diffX < this.Threshold) ? 1.0 - (diffX / this.Threshold) : 0.0;
            double factorY = (diffY < this.Threshold) ? 1.0 - (diffY / this.Threshold) : 0.0;

            double strengthX = factorX * this.Strength;
            double strengthY = factorY * this.Strength;

            // Each axis blends the input with the previous output by its own weight; with strength
            // 0.8 and factor 0.75 the weight is 0.6, so the result is 0.4 of the input plus 0.6 of
            // the previous output.
            Point filtered = new Point(
                (1.0 - strengthX) * input.X + strengthX * this._previous.X,
                (1.0 - strengthY) * input.Y + strengthY * this._previous.Y);

            this._previous = filtered;

            return filtered;
        }
    }
}
