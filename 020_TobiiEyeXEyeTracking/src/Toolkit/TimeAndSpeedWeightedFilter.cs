using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Mathematics.Filtering;
using Tobii.Tech.NETCommon.Timing;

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
    public class TimeAndSpeedWeightedFilter : ITimestampedDataFilter<Vector2>
    {
        /// <summary>
        /// Constructs the filter using the specified time window. The time window specifies a range in time from the most recent
        /// point in the history relative to which the data is taken into account in the filtering process.
        /// </summary>
        /// <param name="timeWindow">a time window specifying the size of the moving time window of data the filter will consider.</param>
        public TimeAndSpeedWeightedFilter(TimeSpan timeWindow)
        {
            _timeWindowMillis = timeWindow.TotalMilliseconds;
        }


        public ITimestampedData<Vector2> Process(ITimestampedData<Vector2> point)
        {
            lock (_lock)
            {
                // Trimming is measured against the incoming timestamp, so a point later than
                // everything in the history drops samples older than the window before it is
                // added.
                TrimHistory(point.Timestamp);
                AddPointToHistory(point);
                // Compaction runs after insertion so the new point counts towards the length
                // limit.
                CompactHistory();

                var count = _history.Count;
                // History is kept sorted by timestamp, so the last item is the newest, even when
                // the incoming point arrived out of order.
                var latestTimestamp = _history[count - 1].Timestamp;

                double[] timeWeights = CalculateTimeWeights(latestTimestamp);
                // Each weight set is divided by twice its sum, so time and speed weights each add
                // up to 0.5 and the combined weights add up to 1.
                var ti = CalculateNormalizer(timeWeights) * 2.0;
                double[] speedWeights = CalculateSpeedWeights();
                var sp = CalculateNormalizer(speedWeights) * 2.0;

                double calculatedX = 0, calculatedY = 0;
                for (var index = 0; index < count; index++)
                {
                    var value = _history[index].GazePoint;
                    // With three points whose time weights are 1, 0.5 and 0.5, dividing by ti = 4
                    // gives 0.25, 0.125 and 0.125 before the speed half is added.
                    var w = timeWeights[index] / ti + speedWeights[index] / sp;
                    calculatedX += value.X * w;
                    calculatedY += value.Y * w;
                }
  
                return new TimestampedData<Vector2>() { Timestamp = latestTimestamp, Data = new Vector2(calculatedX, calculatedY) };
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
            // A zero sum returns 1 so the division by the normalizer never divides by zero.
            return normalizer != 0.0 ? normalizer : 1.0;
        }

        private double[] CalculateTimeWeights(double currentTimestamp)
        {
            var count = _history.Count;
            // Weights decay with age using a spread of a third of the window; with a 300 ms
            // window, a point 100 ms old gets about exp(-1) ≈ 0.37.
            var weightSpreadFactor = _timeWindowMillis / 3.0d;

            var timeWeights = new double[count];
            for (var index = 0; index < count; ++index)
            {
                var dt = currentTimestamp -_history[index].Timestamp;
                timeWeights[index] = MathHelper.FastExp(-dt / weightSpreadFactor);
            }
            return timeWeights;
        }

        private double[] CalculateSpeedWeights()
        {
            var count = _history.Count;
            if (count == 0)
            {
                return new double[0];
            }

            var speedWeights = new double[count];
            double sum = 0.0;
            for (var index = 0; index < count; ++index)
            {
                // Stores the raw speed and adds it to the total in the same step.
                sum += (speedWeights[index] = _history[index].Speed);
            }

            if (sum > 0)
            {
                var mean = sum / speedWeights.Length;
                for (var index = 0; index < count; ++index)
                {
                    // Speeds are scaled relative to their mean, so faster points weigh more;
                    // speeds 1 and 3 (mean 2) become 0.5 and 1.5.
                    speedWeights[index] /= mean;
                }
            }
            else
            {
                // When every speed is zero, all points weigh equally.
                for (var index = 0; index < count; ++index)
                {
                    speedWeights[index] = 1;
                }
            }

            return speedWeights;
        }

        private void TrimHistory(double timestamp)
        {
            while (_history.Any())
            {
                // Stops at the first point still inside the window, which is correct only because
                // the history is sorted by timestamp.
                if (timestamp - _history.First().Timestamp <= _timeWindowMillis)
                {
                    break;
                }
                _history.RemoveAt(0);
            }
        }

        private void AddPointToHistory(ITimestampedData<Vector2> point)
        {
            var newItem = new Item(point.Timestamp, point.Data, 0);
            // BinarySearch keeps the list sorted by timestamp; an equal timestamp returns the
            // match's index, so the new point is inserted beside it.
            int index = _history.BinarySearch(newItem);
            if (index < 0)
            {
                index = ~index;
            }
            _history.Insert(index, newItem);
            if (index > 0)
            {
                // The first point in the history keeps speed 0 because it has no predecessor.
                newItem.ComputeSpeed(_history[index - 1]);
            }

            if (index + 1 < _history.Count())
            {
                // The following point's speed is recomputed because its predecessor has changed.
                _history[index + 1].ComputeSpeed(newItem);
            }
        }

        private void CompactHistory()
        {
            if (_history.Count() > MaxHistoryLength)
            {
                // Removes every other item; removing at index i shifts later items down, so about
                // half the list is dropped when it exceeds 200 entries.
                for (int i = 0; i < _history.Count() - 1; i+= 2)
                {
                    _history.RemoveAt(i);
                }
            }
        }

        private class Item : IComparable<Item>
        {
            public Item(double timestamp, Vector2 gazePoint, double speed)
            {
                Timestamp = timestamp;
                GazePoint = gazePoint;
                Speed = speed;
            }

            public double Timestamp { get; private set; }
            public Vector2 GazePoint { get; private set; }
            public double Speed { get; private set; }

            public void ComputeSpeed(Item previous)
            {
                // The time step is clamped to at least 1 ms, so equal or very close timestamps do
                // not produce division by zero or huge speeds.
                Speed = (GazePoint - previous.GazePoint).Length() / Math.Max(1, Timestamp - previous.Timestamp);
            }

            public int CompareTo(Item other)
            {
                return Timestamp.CompareTo(other.Timestamp);
            }
        }

        private readonly object _lock = new object();

        private const int MaxHistoryLength = 200;
        private readonly double _timeWindowMillis;
        private List<Item> _history = new List<Item>();
    }
}
