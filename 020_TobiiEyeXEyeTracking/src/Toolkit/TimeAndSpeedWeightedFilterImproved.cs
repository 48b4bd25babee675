using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Mathematics.Filtering;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.EyeTracking.Toolkit
{
    /// <summary>
    /// Filter that works with 2D timestamped data (such as gaze input).
    /// 
    /// The filter adjust the weight of a gaze point based on both the time since that gaze point was observed (time weight), and
    /// the speed of the gaze (speed weight). This is done in order to get higher accuracy (due to high weight for old, slow history points) 
    /// and low latency (due to high weight for recent, fast history points).
    /// 
    /// The normalized weights are used to compute a weighted average of the history. This is the resulting calculated point.
    /// </summary>
    public class TimeAndSpeedWeightedFilterImproved : ITimestampedDataFilter<Vector2>
    {
        /// <summary>
        /// Constructs the filter using the specified time window. The time window specifies a range in time from the most recent
        /// point in the history relative to which the data is taken into account in the filtering process.
        /// </summary>
        /// <param name="timeWindow">a time window specifying the size of the moving time window of data the filter will consider.</param>
        public TimeAndSpeedWeightedFilterImproved(TimeSpan timeWindow)
        {
            _timeWindowMillis = timeWindow.TotalMilliseconds;
        }

        public ITimestampedData<Vector2> Process(ITimestampedData<Vector2> point)
        {
            lock (_lock)
            {
                TrimHistory(point.Timestamp);
                AddPointToHistory(point);
                CompactHistory();

                // Here count is the index of the newest point; the oldest point, index 0, is used
                // only as a speed reference and is skipped in the weighted average.
                var count = _history.Count - 1;
                double latestTimestamp = _history[count].Timestamp;

                // time weights
                double[] timeWeights = CalculateTimeWeights(latestTimestamp);
                double nls = CalculateNormalizer(timeWeights);

                // speed weights
                var speedWeights = CalculateSpeedWeights();
                var nss = CalculateNormalizer(speedWeights);

                // Must run after the speed weights are calculated and before the modifiers are
                // applied; setting OutlierWeightModifier to 0 removes the newest point's share.
                CheckLastPointForOutlier();

                // boost points with constant speed, ie have 2 similar speeds after each other
                for (int i = 0; i < count; ++i)
                {
                    // speedWeights[i] belongs to history item i+1 because item 0 is skipped.
                    speedWeights[i] = speedWeights[i] / nss * _history[i + 1].Speed2WeightModifier * _history[i + 1].OutlierWeightModifier;
                }

                nss = CalculateNormalizer(speedWeights);
                // With a single point in the history there is nothing to weight, so the point
                // itself is returned unchanged.
                if (count > 0)
                {
                    var w1 = new double[count];
                    for (int i = 0; i < count; ++i)
                    {
                        // Unlike the basic filter, the time and speed weights are multiplied, so a
                        // point must be both recent and steady to carry weight.
                        w1[i] = timeWeights[i] / nls * speedWeights[i] / nss;
                    }
                    // If every product is near zero, the normalizer returns 1 and the output tends
                    // towards the origin.
                    var w1Norm = CalculateNormalizer(w1);

                    double x = 0, y = 0;
                    for (int i = 0; i < count; ++i)
                    {
                        var p = _history[i + 1].GazePoint;
                        var w = w1[i] / w1Norm;
                        x += p.X * w;
                        y += p.Y * w;
                    }

                    return new TimestampedData<Vector2>() { Timestamp = latestTimestamp, Data = new Vector2(x, y) };
                }

                var pv = _history[count].GazePoint;
                return new TimestampedData<Vector2>() { Timestamp = latestTimestamp, Data = new Vector2(pv.X, pv.Y) };

            }
        }

        public void Reset()
        {
            lock (_lock)
            {
                _history.Clear();
            }
        }

        static double CalculateNormalizer(double[] weights)
        {
            double normalizer = 0.0;
            int length = weights.Length;
            for (int index = 0; index < length; ++index)
                normalizer += weights[index];
            return !MathHelper.Approximately(normalizer, 0.0) ? normalizer : 1.0;
        }

        private double[] CalculateTimeWeights(double currentTimestamp)
        {
            var count = _history.Count - 1;
            if (count <= 0)
            {
                // A one-element array keeps CalculateNormalizer valid when the history has one
                // point.
                return new[] { 1.0 };
            }
            // The spread is half the window; with a 200 ms window, a point 100 ms old weighs
            // exp(-1) ≈ 0.37.
            double spanMs = _timeWindowMillis / TimeWeightSpreadFactor;
            var timeWeights = new double[count];
            for (var index = 0; index < count; ++index)
            {
                var dt = currentTimestamp - _history[index + 1].Timestamp;
           
                timeWeights[index] = MathHelper.FastExp(-dt / spanMs);
            }
            return timeWeights;
        }

        private double[] CalculateSpeedWeights()
        {
            var count = _history.Count - 1;
            if (count <= 0)
            {
                return new[] { 1.0 };
            }

            var speedWeights = new double[count];

            double sum = 0.0;
            for (var index = 0; index < count; ++index)
            {
                sum += (speedWeights[index] = _history[index + 1].Speed);
            }

            if (sum > 0)
            {
                var mean = sum / count;
                for (var index = 0; index < count; ++index)
                {
                    // Weight falls with relative deviation from the mean speed: a speed of twice
                    // the mean gives (1/2)^5 ≈ 0.03, and the mean speed itself gives 1.
                    speedWeights[index] = MathHelper.Pow(1.0 / (MathHelper.Abs(speedWeights[index] - mean) / mean + 1.0),
                                                         5.0d);
                }
            }
            else
            {
                for (var index = 0; index < count; ++index)
                {
                    speedWeights[index] = 1;
                }
            }
            return speedWeights;
        }

        //Checks the last point for being an outlier by speed and if it is an outlier adjusts the outlier weighting to neutralize that point.
        private void CheckLastPointForOutlier()
        {
            int historyPointsWithoutLast = _history.Count - 1;

            if(historyPointsWithoutLast < 2){
                return;
            }

            double meanWithoutLast = 0;
            // Averages the speeds of items 1 through n-1, leaving out item 0 (which has no speed)
            // and the newest item.
            for(int i = 0; i < historyPointsWithoutLast - 1; i++) {
                meanWithoutLast += _history[i+1].Speed;
            }
            if (meanWithoutLast > 0)
            {
                meanWithoutLast = meanWithoutLast / (historyPointsWithoutLast - 1);
                // The newest point is flagged when its speed is more than 10 times the average of
                // the others.
                if (_history[historyPointsWithoutLast].Speed > meanWithoutLast * OutlierSpeedThreshold)
                {
                    _history[historyPointsWithoutLast].OutlierWeightModifier = 0;
                }
            }
        }

        private void TrimHistory(double timestamp)
        {
            // remove history points with timestamps too far behind the current gaze point
            while (_history.Any())
            {
                if (timestamp - _history.First().Timestamp <= _timeWindowMillis)
                {
                    break;
                }
                _history.RemoveAt(0);
            }

            // remove history points with timestamps too far ahead of the current gaze point
            while (_history.Any())
            {
                // Points more than 1 s later than the incoming one are dropped, so a backwards
                // jump in timestamps does not keep stale future samples.
                if (_history.Last().Timestamp - timestamp <= TimeWindowForwardThresholdMs)
                {
                    break;
                }
                _history.RemoveAt(_history.Count - 1);
            }
        }

        private void AddPointToHistory(ITimestampedData<Vector2> point)
        {
            int index;
            var newItem = new Item(point.Timestamp, point.Data, 0, 0);
            if (_history.IsEmpty() || newItem.Timestamp > _history.Last().Timestamp)
            {
                index = _history.Count;
                _history.Insert(index, newItem);
            }
            else
            {
                index = _history.BinarySearch(newItem);
                if (index < 0)
                {
                    index = ~index;
                    _history.Insert(index, newItem);
                }
                else
                {
                    // An equal timestamp replaces the existing item, so duplicates never build up
                    // and the replacement starts with both modifiers reset to 1.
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
                // The modifier drops to 0.5 on an abrupt change and returns to 1 when Speed2 is
                // recomputed as steady.
                newItem.CalculateSpeed2WeightModifier();
            }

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
                // The item two places later gets a new two-step speed because its reference point
                // has changed.
                _history[index + 2].CalculateSpeed2WeightModifier();
            }
        }

        private void CompactHistory()
        {
            if (_history.Count() > MaxHistoryLength)
            {
                for (int i = 0; i < _history.Count() - 1; ++i)
                {
                    _history.RemoveAt(i);
                }
            }
        }

        private class Item : IComparable<Item>
        {
            public Item(double timestamp, Vector2 gazePoint, double speed, double speed2)
            {
                Timestamp = timestamp;
                GazePoint = gazePoint;
                Speed = speed;
                Speed2 = speed2;
                Speed2WeightModifier = 1;
                OutlierWeightModifier = 1;
            }

            public double Timestamp { get; private set; }
            public Vector2 GazePoint { get; private set; }
            public double Speed { get; private set; }
            public double Speed2 { get; private set; }
            public double Speed2WeightModifier { get; set; }
            public double OutlierWeightModifier { get; set; }

            public void ComputeSpeed(Item previous)
            {
                Speed = (GazePoint - previous.GazePoint).Length() / Math.Max(1, Timestamp - previous.Timestamp);
            }

            public void ComputeSpeed2(Item previous)
            {
                Speed2 = (GazePoint - previous.GazePoint).Length() / Math.Max(1, Timestamp - previous.Timestamp);
            }

            public void CalculateSpeed2WeightModifier(){
                // Halves the weight when the one-step speed is more than 3 times the two-step
                // speed, which marks an abrupt change in pace.
                if (Speed2 * Speed2WeightModifierThreshold < Speed)
                {
                    Speed2WeightModifier = 0.5;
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

        private readonly object _lock = new object();

        private const int MaxHistoryLength = 200;
        private const double TimeWeightSpreadFactor = 2.0d;
        private const double Speed2WeightModifierThreshold = 3.0d;
        private const double OutlierSpeedThreshold = 10.0d;//a point will it's the last point and has this factor more speed than the rest, the weight is set to 0
        private const double TimeWindowForwardThresholdMs = 1000d;
        private readonly double _timeWindowMillis;
        private readonly List<Item> _history = new List<Item>();
    }
}
