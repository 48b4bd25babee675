/*
 * Detects fixations with a speed-based state machine. Each on-screen sample's speed, its distance
 * in rounded display-area units divided by the timestamp difference, moves the filter between
 * moving, braking and fixation states, and the normalized points of each fixation are averaged
 * into one Fixation. The state lives in instance fields that Reset sets once in the constructor,
 * so a second call on the same instance continues from where the previous call stopped.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Tobii.GazeViewer.Common.EyeTracking.GazePlots.FixationFilters;
using Tobii.GazeViewer.Common.Time;

namespace Tobii.GazeViewer.TecSuiteInteraction.FixationFilters.SimpleFilters
{
    public class SimpleFilter : IFixationFilter
    {
        private readonly double _fixLimit;
        private long _lastTimestamp;
        private int _lastX;
        private int _lastY;
        private double _lastSpeed;
        private bool _isBraking;
        private bool _isFixation;
        private bool _wasFixation;

        public SimpleFilter(double fixationLimitSpeed)
        {
            _fixLimit = fixationLimitSpeed;
            Reset();
        }

        /// <summary>
        /// Default limit of 0.0001 display-area units per timestamp unit.
        /// </summary>
        public SimpleFilter() : this(0.0001)
        {
        }

        public ICollection<Fixation> GetFixationList(IEnumerable<GazeData> gazeData)
        {
            var filteredFixations = new List<Fixation>();

            var nofPoints = 0;
            long timeStart = 0;
            double sumX = 0;
            double sumY = 0;
            double sumXNorm = 0;
            double sumYNorm = 0;

            foreach (var gazeDataItem in gazeData)
            {
                var x = (int)Math.Round(gazeDataItem.DisplayAreaCoordinate.X);
                var y = (int)Math.Round(gazeDataItem.DisplayAreaCoordinate.Y);
                var xNorm = gazeDataItem.NormalizedDisplayCoordinate.X;
                var yNorm = gazeDataItem.NormalizedDisplayCoordinate.Y;

                // Samples off the primary screen are skipped entirely and do not update the
                // previous point or timestamp.
                if (x < 0 || x > SystemParameters.PrimaryScreenWidth ||
                    y < 0 || y > SystemParameters.PrimaryScreenHeight)
                    continue;

                var timestamp = gazeDataItem.Timestamp;

                // On the first sample after construction, the previous point is the origin and the
                // previous timestamp is zero.
                double dx = x - _lastX;
                double dy = y - _lastY;

                var distance = Math.Sqrt(dx * dx + dy * dy);

                double timeDiff = timestamp - _lastTimestamp;

                // Calculate speed of movement
                var speed = distance / timeDiff;

                // Braking starts when speed drops to the limit or below after being above it. A
                // fixation ends as soon as speed exceeds the limit. Braking turns into a fixation
                // on the first sample whose speed is not lower than the speed before it.
                if (speed <= _fixLimit && _lastSpeed > _fixLimit)
                {
                    _isBraking = true;
                }
                else if (_isFixation && speed > _fixLimit)
                {
                    _isFixation = false;
                    _isBraking = false;
                }
                else if (_isBraking && speed - _lastSpeed >= 0)
                {
                    _isBraking = false;
                    _isFixation = true;
                }

                // Group all points together that belongs to one fixation
                if (_isFixation)
                {
                    // The first sample of a fixation is added here too, but the start branch below
                    // then clears the sums, so that sample is left out of the average: a fixation
                    // over samples S1 to S4 averages S2 to S4, while its interval starts at S1.
                    nofPoints++;
                    sumX += x;
                    sumY += y;
                    sumXNorm += xNorm;
                    sumYNorm += yNorm;
                }

                if (_wasFixation && !_isFixation && nofPoints != 0)
                {
                    // The fixation ends at the timestamp of the first sample that is no longer
                    // part of it.
                    var timeEnd = gazeDataItem.Timestamp;
                    var p = new Point(sumXNorm / nofPoints, sumYNorm / nofPoints);
                    filteredFixations.Add(new Fixation(p, new TimeInterval(timeStart, timeEnd)));
                }
                else if (_isFixation && !_wasFixation)
                {
                    // nofPoints is not cleared after a fixation is emitted; it is cleared here
                    // when the next fixation begins.
                    nofPoints = 0;
                    sumX = 0;
                    sumY = 0;
                    sumXNorm = 0;
                    sumYNorm = 0;
                    timeStart = gazeDataItem.Timestamp;
                }

                _lastX = x;
                _lastY = y;
                _lastTimestamp = timestamp;
                _lastSpeed = speed;

                _wasFixation = _isFixation;
            }
            // Add last fixation, if any
            if (_isFixation && nofPoints != 0)
            {
                var timeEnd = _lastTimestamp;
                var p = new Point(sumXNorm / nofPoints, sumYNorm / nofPoints);
                filteredFixations.Add(new Fixation(p, new TimeInterval(timeStart, timeEnd)));
            }

            return filteredFixations;
        }

        // Reset class.
        private void Reset()
        {
            _lastX = 0;
            _lastY = 0;
            _lastSpeed = 0;
            _isBraking = false;
            // Starting in the fixation state with no previous fixation makes the first accepted
            // sample open a fixation.
            _isFixation = true;
            _wasFixation = false;
        }
    }
}
