namespace Tobii.Tech.NETCommon.Mathematics.Filtering
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Timing;

    /// <summary>
    /// Smoothing algorithm that takes the speed of finger movement and the time domain difference between the current input and each individual history point into
    /// account for each distance, with each distance contributing to the final averaging result with different weight.
    ///
    /// The weights are the main component of the main datastructure, the History.
    /// -The highest weight is for current data (t == 0)
    /// -Each element has an associated weight, the timeWeight. The timeWeight depends on its timestamp.
    /// -Lower span of timestamps => higher weights
    /// -For h_i (where i is an integer referrring to an element in the history),
    ///  dt_i = current_time - h_i timestamp,
    ///  timeWeight(i) = FastExp(-dt_i)
    /// - velocityWeight(i) = distance(h_1, h_i) /dt_i
    /// - velocityWeight(i) = Speed2WeightModifier * (velocityWeight(i) / sumOfAll_velocityWeightsInHistory) / T^2
    /// - where Speed2WeightModifier(i) = 0.5 if Speed2 * Speed2WeightModifierThreshold < Speed
    ///                                 = 1 otherwise
    ///   - where T = sumOfAll_velocityWeightsInHistory / history.size(), i.e av speed
    /// - weight(i) = timeWeight(i) + velocityWeight(i)
    ///
    /// The algorithm runs inside a lock, to prevent race condition in case the input data and the filter process is run from separate threads.
    /// </summary>
    public class TimeAndSpeedWeightedFilterImproved : ITimestampedDataFilter<Vector2>
    {
        /// <summary>
        /// Ordered by Timestamp so the history list can be binary searched; equal timestamps
        /// compare as equal and are replaced on insert.
        /// </summary>
        private class Item : IComparable<Item>
        {
            public Item(double timestamp, Vector2 gazePoint, double speed, double speed2)
            {
                Timestamp = timestamp;
                GazePoint = gazePoint;
                Speed = speed;
                Speed2 = speed2;
                Speed2WeightModifier = 1.0;
                OutlierWeightModifier = 1.0;
            }

            public double Timestamp { get; private set; }

            public Vector2 GazePoint { get; private set; }

            public double Speed { get; private set; }

            public double Speed2 { get; private set; }

            public double Speed2WeightModifier { get; set; }

            public double OutlierWeightModifier { get; set; }

            public void ComputeSpeed(Item previous)
            {
                // Speed to the preceding item; the divisor is clamped to at least 1 time unit so
                // close or equal timestamps cannot divide by zero.
                Speed = (GazePoint - previous.GazePoint).Length() / Math.Max(1.0, Timestamp - previous.Timestamp);
            }

            public void ComputeSpeed2(Item previous)
            {
                // Same as Speed, but measured to the item two places back.
                Speed2 = (GazePoint - previous.GazePoint).Length() / Math.Max(1.0, Timestamp - previous.Timestamp);
            }

            public void CalculateSpeed2WeightModifier()
            {
                // A one-step speed more than three times the two-step speed suggests a jump that
                // reverses, so this point's speed weight is halved.
                if (Speed2 * Speed2WeightModifierThreshold < Speed)
                {
                    Speed2WeightModifier = 0.5f;
                }
                else
                {
                    Speed2WeightModifier = 1;
                }
            }

            public int CompareTo(Item other)
            {
                return Timestamp.CompareTo(other.Timestamp);
            }
        }

        /// <summary>
        /// Above this count CompactHistory drops about every second item.
        /// </summary>
        private const int MaxHistoryLength = 200;
        private const double TimeWeightSpreadFactor = 2;
        private const double Speed2WeightModifierThreshold = 3.0;
        private const double OutlierSpeedThreshold = 10.0;
        /// <summary>
        /// History items more than this far ahead of a new timestamp are discarded, so a clock jump
        /// backwards does not leave stale future points.
        /// </summary>
        private const double TimeWindowForwardThresholdMs = 1e3;

        private readonly double _timeWindowMillis;
        private readonly object _lock = new object();
        private readonly List<Item> _history = new List<Item>();

        /// <summary>
        /// A smoothing algorithm which takes timespan window and speed of finger movement into account.
        /// </summary>
        /// <param name="timeWindow">
        /// Half of the length of the history window. timeWindow.TotalMilliseconds distance means history containing the data with [t-w, t] timespan.
        /// It can be dynamically reconfigurable at runtime: finger input is resampled at regular interval dt and
        /// each element of history contains interpolated datapoints to the corresponding time domain.
        /// </param>
        public TimeAndSpeedWeightedFilterImproved(TimeSpan timeWindow)
        {
            _timeWindowMillis = timeWindow.TotalMilliseconds;
        }

        /// <summary>
        /// Single run of the Filter. Refer to <see cref="ITimestampedDataFilter{T}.Process(ITimestampedData{T})"/> for a more
        /// detailed description.
        /// </summary>
        /// <param name="point">
        /// A new input datapoint which is stamped with timestamp.
        /// </param>
        /// <returns>
        /// The smoothed data.
        /// </returns>
        public ITimestampedData<Vector2> Process(ITimestampedData<Vector2> point)
        {
            lock (_lock)
            {
                // Trimming happens before insertion, so the window is measured from the incoming
                // timestamp, not from the newest stored one.
                TrimHistory(point.Timestamp);
                AddPointToHistory(point);
                CompactHistory();

                // The newest item may not be the incoming point when it arrived out of order.
                int i = _history.Count - 1;
                double currentTimestamp = _history[i].Timestamp;
                double[] timeWeights = CalculateTimeWeights(currentTimestamp);
                double timeWeightsNormalizer = CalculateNormalizer(timeWeights);

                double[] speedWeights = CalculateSpeedWeights();
                double speedWeightsNormalizer = CalculateNormalizer(speedWeights);

                // Runs after speedWeights is computed, so a zero modifier set here applies in the
                // loop below on this call and remains for later calls.
                CheckLastPointForOutlier();

                for (int k = 0; k < i; ++k)
                {
                    // Weight arrays are offset by one: index k belongs to _history[k + 1], and
                    // _history[0] never contributes to the output.
                    speedWeights[k] = speedWeights[k] / speedWeightsNormalizer * _history[k + 1].Speed2WeightModifier * _history[k + 1].OutlierWeightModifier;
                }
                speedWeightsNormalizer = CalculateNormalizer(speedWeights);

                // With a single item there are no weights, so the point is returned as is.
                if (i > 0)
                {
                    double[] weight = new double[i];
                    for (int k = 0; k < i; ++k)
                    {
                        // Product of the normalised time and speed weights; if every speed weight
                        // is zero, the normalizer falls back to 1 and all weights are zero.
                        weight[k] = timeWeights[k] / timeWeightsNormalizer * speedWeights[k] / speedWeightsNormalizer;
                    }
                    double weightsNormalizer = CalculateNormalizer(weight);

                    double smoothX = 0;
                    double smoothY = 0;
                    for (int k = 0; k < i; ++k)
                    {
                        Vector2 historyGazePoint = _history[k + 1].GazePoint;
                        double normalizedWeight = weight[k] / weightsNormalizer;
                        smoothX += historyGazePoint.X * normalizedWeight;
                        smoothY += historyGazePoint.Y * normalizedWeight;
                    }
                    return new TimestampedData<Vector2>
                    {
                        Timestamp = currentTimestamp,
                        Data = new Vector2(smoothX, smoothY)
                    };
                }
                else
                {
                    Vector2 historyGazePoint = _history[i].GazePoint;
                    return new TimestampedData<Vector2>
                    {
                        Timestamp = currentTimestamp,
                        Data = new Vector2(historyGazePoint.X, historyGazePoint.Y)
                    };
                }
            }
        }

        /// <summary>
        /// Resets the history. Call this function after clutching to avoid
        /// smidge.
        /// </summary>
        public void Reset()
        {
            lock (_lock)
            {
                _history.Clear();
            }
        }

        // normalize to make weight's sum = 1
        private static double CalculateNormalizer(double[] weights)
        {
            double normalizer = 0.0;
            int n = weights.Length;
            for (int i = 0; i < n; ++i)
            {
                normalizer += weights[i];
            }
            // A near-zero sum returns 1 instead, so dividing by the result leaves the weights
            // unchanged and never divides by zero.
            if (!MathHelper.Approximately(normalizer, 0.0))
            {
                return normalizer;
            }
            return 1.0f;
        }

        /// <summary>
        /// Calculates the weights based on the time domain with which the history was saved.
        /// If the history doesn't have more than 1 datapoint, it is assumed that the only
        /// datapoint is the latest one and it's assigned a weight of 1.
        /// </summary>
        /// <param name="currentTimestamp">Timestamp to base the weights on.</param>
        /// <returns>The calculated weights.</returns>
        private double[] CalculateTimeWeights(double currentTimestamp)
        {
            int i = _history.Count - 1;
            if (i <= 0)
            {
                return new double[] { 1.0 };
            }

            // Weights decay by e per half window; a 100 ms window gives a 50 ms spread, so a point
            // 50 ms old weighs about 0.37.
            double timeWeightSpreadMs = _timeWindowMillis / TimeWeightSpreadFactor;
            double[] timeWeights = new double[i];
            for (int k = 0; k < i; ++k)
            {
                double timeDelta = currentTimestamp - _history[k + 1].Timestamp;
                // Fast exp approximation.
                timeWeights[k] = MathHelper.FastExp(-timeDelta / timeWeightSpreadMs);
            }
            return timeWeights;
        }

        /// <summary>
        /// Calculates speed weights for history.
        /// </summary>
        /// <returns>Calculated weights.</returns>
        private double[] CalculateSpeedWeights()
        {
            int i = _history.Count - 1;
            if (i <= 0)
            {
                return new double[] { 1.0 };
            }

            double[] speedWeights = new double[i];
            double speedSum = 0.0;
            for (int k = 0; k < i; ++k)
            {
                speedSum += speedWeights[k] = _history[k + 1].Speed;
            }

            if (speedSum > 0.0)
            {
                double meanSpeed = speedSum / i;
                for (int k = 0; k < i; ++k)
                {
                    // Points near the mean speed get weight 1, and weight falls off with the fifth
                    // power; a point at twice the mean gets (1/2)^5 = 0.03125.
                    speedWeights[k] = MathHelper.Pow(1 / (MathHelper.Abs(speedWeights[k] - meanSpeed) / meanSpeed + 1), 5.0);
                }
            }
            else
            {
                for (int k = 0; k < i; ++k)
                {
                    speedWeights[k] = 1.0;
                }
            }

            return speedWeights;
        }

        // Penalizes weight if we see a sudden spike in speed at the last point. Affects the next weight calculation, i.e. the next point.
        private void CheckLastPointForOutlier()
        {
            int currentPointIndex = _history.Count - 1;
            // At least two earlier speeds are needed to form an average to compare against.
            if (currentPointIndex < 2)
            {
                return;
            }

            double speedSumExcludingCurrent = 0.0;
            // Averages the speeds of _history[1] through the item just before the current one.
            for (int i = 0; i < currentPointIndex - 1; ++i)
            {
                speedSumExcludingCurrent += _history[i + 1].Speed;
            }

            if (speedSumExcludingCurrent > 0.0)
            {
                double speedAverageExcludingCurrent = speedSumExcludingCurrent / (currentPointIndex - 1);
                if (_history[currentPointIndex].Speed > speedAverageExcludingCurrent * OutlierSpeedThreshold)
                {
                    _history[currentPointIndex].OutlierWeightModifier = 0.0;
                }
            }
        }

        /// <summary>
        /// Trims out the history, so that the current and future points are in. In particular:
        /// All trailing points with a timestamp further back than the current timestamp - TimeWindowMs are removed.
        /// All leading points with a timestamp more than a threshold after the current timestamp are removed.
        /// </summary>
        /// <param name="timestamp">The current timestamp to trim history against.</param>
        private void TrimHistory(double timestamp)
        {
            // Removes points older than the window; history is kept sorted, so the oldest items
            // are always at the front.
            while (_history.Any() && timestamp - _history.First().Timestamp > _timeWindowMillis)
            {
                _history.RemoveAt(0);
            }

            while (_history.Any() && _history.Last().Timestamp - timestamp > TimeWindowForwardThresholdMs)
            {
                _history.RemoveAt(_history.Count - 1);
            }
        }

        /// <summary>
        /// Create a new Item and add it to the history with correct speed and speed2.
        /// </summary>
        private void AddPointToHistory(ITimestampedData<Vector2> point)
        {
            Item newItem = new Item(point.Timestamp, point.Data, 0.0f, 0.0f);
            int index;
            // In-order samples take the fast append path; others are placed by timestamp.
            if (!_history.Any() || newItem.Timestamp > _history.Last().Timestamp)
            {
                index = _history.Count;
                _history.Insert(index, newItem);
            }
            else
            {
                index = _history.BinarySearch(newItem);
                if (index < 0)
                {
                    // Invert index to get the insertion point.
                    index = ~index;
                    _history.Insert(index, newItem);
                }
                else
                {
                    // An item with the same timestamp is overwritten, not duplicated.
                    _history[index] = newItem;
                }
            }

            if (index > 0)
            {
                newItem.ComputeSpeed(_history[index - 1]);
            }

            if (index > 1)
            {
                newItem.ComputeSpeed2(_history[index - 2]);
                newItem.CalculateSpeed2WeightModifier();
            }

            // Neighbours after an out-of-order insertion get their speeds recomputed against the
            // new item, keeping Speed and Speed2 consistent with list order.
            if (index + 1 < _history.Count)
            {
                _history[index + 1].ComputeSpeed(newItem);
                if (index > 0)
                {
                    _history[index + 1].ComputeSpeed2(_history[index - 1]);
                    _history[index + 1].CalculateSpeed2WeightModifier();
                }
            }

            if (index + 2 < _history.Count)
            {
                _history[index + 2].ComputeSpeed2(newItem);
                // The modifier drops to 0.5 on an abrupt change and returns to 1 when Speed2 is
                // recomputed as steady.
                _history[index + 2].CalculateSpeed2WeightModifier();
            }
        }

        /// <summary>
        /// Removes every second item from history if it contains more than MaxHistoryLength items.
        /// </summary>
        private void CompactHistory()
        {
            if (_history.Count() <= MaxHistoryLength)
            {
                return;
            }

            // Each RemoveAt shifts the list down, so stepping by 1 removes every second original
            // item while keeping the newest; 201 items shrink to 101.
            for (int i = 0; i < _history.Count() - 1; ++i)
            {
                _history.RemoveAt(i);
            }
        }
    }
}
