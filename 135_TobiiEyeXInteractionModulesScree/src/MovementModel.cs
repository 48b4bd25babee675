/*
 * Turns a stream of head positions into a smoothed movement score. Update records the distance the
 * head moved since the last valid position, stamped with the current time, in a bounded queue.
 * Movement then weights each recent, in-range distance by how fresh it is, scales the sum, and
 * blends it with the previous result. Movement changes stored state, so each call advances the
 * smoothing by one step.
 */
namespace Tobii.EyeX.Interaction.Modules.ScreenTime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tobii.Tech.NETCommon.Mathematics;
    using Settings.Configuration.Screentime;
    using Settings.Framework;
    using Tobii.Tech.NETCommon.TrackingDevice.API;
    using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;
    using Tobii.Tech.NETCommon.Timing;
    using Tobii.Tech.NETCommon.Logging;

    internal sealed class MovementModel
    {
        private struct MovementData // difference in position between two input timestamps
        {
            public double Distance;
            public DateTime Time;
        }

        private readonly ITimeProvider _timeProvider;
        private readonly int _maxNumberOfsamples;
        private readonly double _scaleFactor;
        private readonly double _weight;
        private readonly double _minDeltaMovementThreshold;
        private readonly double _maxDeltaMovementThreshold;
        private readonly TimeSpan _maxAge;
        /// <summary>
        /// FIFO of recent samples, capped at _maxNumberOfsamples; the oldest entry is dropped
        /// before each enqueue once the cap is reached.
        /// </summary>
        private readonly Queue<MovementData> _movements;
        private Vector3 _lastHeadPosition;
        private bool _hasLastHeadPosition;
        /// <summary>
        /// Previous output of Movement, capped at 1.0, that is carried into the next blend.
        /// </summary>
        private double _previousMovementPercentage;

        public MovementModel(ITimeProvider timeProvider, MovementSettings movementSettings)
        {
            _timeProvider = timeProvider;
            _maxNumberOfsamples = movementSettings.MaximumNumberOfSamples;
            _scaleFactor = movementSettings.ScaleFactor;
            _weight = movementSettings.Weight;
            _minDeltaMovementThreshold = movementSettings.MinDeltaMovementThreshold;
            _maxDeltaMovementThreshold = movementSettings.MaxDeltaMovementThreshold;
            _maxAge = TimeSpan.FromSeconds(movementSettings.MaxAge);
            _movements = new Queue<MovementData>(_maxNumberOfsamples);
        }

        public void Update(LowFreqHeadPositionData data)
        {
            Vector3 newPosition = new Vector3(data.Position.X, data.Position.Y, data.Position.Z);
            bool isValid = (data.Validity == Validity.Valid);

            // Defaults to zero distance. Invalid samples, and the first valid one after
            // construction, still take a queue slot and push older movements out.
            var item = new MovementData() { Distance = 0, Time = _timeProvider.UtcNow }; 
            if (isValid) 
            {
                if(_hasLastHeadPosition)
                {
                    item.Distance = Vector3.Distance(newPosition, _lastHeadPosition);
                }
                // Only a valid position becomes the new reference, so the next distance is
                // measured across any run of invalid samples.
                _lastHeadPosition = newPosition;
                _hasLastHeadPosition = true;
            }
            if (_movements.Count == _maxNumberOfsamples)
            {
                _movements.Dequeue();
            }
            _movements.Enqueue(item);
        }

        public double Movement()
        {
            DateTime utcNow = _timeProvider.UtcNow;
            DateTime oldestValidLimit = utcNow - _maxAge;
            // Qualifying samples are younger than _maxAge and have a distance within the min/max
            // thresholds. Each contributes its freshness, (maxAge - age)/maxAge, which falls
            // linearly from 1 to 0. Example: with maxAge 10 s, samples aged 2 s and 5 s give 0.8 +
            // 0.5 = 1.3. With scale 0.5 and weight 0.25 this is 0.1625, plus a previous 0.4 × 0.75
            // = 0.3, for a total of 0.4625.
            double average = _movements
                .Where(m => m.Time > oldestValidLimit &&
                            m.Distance >= _minDeltaMovementThreshold &&
                            m.Distance <= _maxDeltaMovementThreshold)
                .Sum(m => (_maxAge - (utcNow - m.Time)).TotalSeconds / _maxAge.TotalSeconds) * _scaleFactor * _weight + _previousMovementPercentage * (1 - _weight);

            // Only the stored value is capped at 1.0. The returned value is not capped and can
            // exceed 1.
            _previousMovementPercentage = Math.Min(average, 1.0);
            return average;
        }
    }
}
