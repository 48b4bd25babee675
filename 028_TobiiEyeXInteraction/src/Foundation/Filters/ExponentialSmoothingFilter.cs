/*
 * Smooths a stream of gaze points with an exponential moving average whose weight comes from a
 * pluggable alpha strategy. Fixation events and new parameters pass straight through to that
 * strategy. Restart reseeds both the strategy and the stored points, so the average starts from a
 * known position.
 */
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Foundation.Filters
{
    public class ExponentialSmoothingFilter
    {
        public Vector2 Current { get; private set; }
        public double LastUpdated { get; private set; }

        private Vector2 _previousFiltered = Vector2.Zero;
        private Vector2 _previousUnfiltered = Vector2.Zero;
        private readonly IExponentialAlphaAlgorithm _strategy;

        /// <summary>
        /// Without a seed, the stored points start at Vector2.Zero and the strategy is not
        /// restarted.
        /// </summary>
        public ExponentialSmoothingFilter(IExponentialAlphaAlgorithm strategy, Vector2? seed = null)
        {
            _strategy = strategy;
            if (seed != null)
            {
                Restart(seed.Value);
            }
        }

        public void UpdateParams(ExponentialSmoothingFilterParams parameters)
        {
            _strategy.SetParameters(parameters);
        }

        public void Restart(Vector2 seed)
        {
            _strategy.Restart();
            Current = _previousFiltered = _previousUnfiltered = seed;
        }

        public void AddUnfilteredGazePoint(double timestamp, Vector2 gazePoint)
        {
            _previousFiltered = Current;
            var exponentialAlpha = _strategy.CalculateAlpha();
            // The blend uses the point passed in the previous call, not gazePoint, which is only
            // stored below for the next call. Example: alpha 0.4, previous filtered (0,0) and
            // previous raw (10,0) give Current (4,0).
            Current = exponentialAlpha * _previousUnfiltered + (1 - exponentialAlpha) * _previousFiltered;
            LastUpdated = timestamp;
            _previousUnfiltered = gazePoint;
        }

        public void AddNewSlowFixationData(FixationDataEventType eventType)
        {
            _strategy.AddFixation(eventType);
        }
    }

    /// <summary>
    /// Settings read by the alpha strategies; the defaults let alpha range from 0.001 to 0.4 and
    /// shrink by 20 percent per fixating sample.
    /// </summary>
    public class ExponentialSmoothingFilterParams
    {
        public readonly double MinExp;
        public readonly double MaxExp;
        public readonly double CutDistance;
        public readonly double DegradingDistanceInProcent;
        public readonly double DegradingSpeedInProcent;
        public readonly double IncrementalSpeedWhileFixating;

        public ExponentialSmoothingFilterParams(double minAlphaValue = 0.001,
            double maxAlphaValue = 0.4,
            double incrementalSpeedWhileFixating = 0.2,
            double cutDistanceInPixels = 0.0,
            double degradingDistanceOfCutDistanceInProcent = 0.90,
            double degradingSpeedInProcent = 0.2)
        {
            MinExp = minAlphaValue;
            MaxExp = maxAlphaValue;
            IncrementalSpeedWhileFixating = incrementalSpeedWhileFixating;
            CutDistance = cutDistanceInPixels;
            DegradingDistanceInProcent = degradingDistanceOfCutDistanceInProcent;
            DegradingSpeedInProcent = degradingSpeedInProcent;
        }
    }

}
