/*
 * Turns eye-tracker eye position samples into values for an eye positioning view. It produces
 * mirrored on-screen eye points and an eye size that grows or shrinks with head distance. Static
 * helpers map distance and edge proximity to a gray level or a darkening amount. ReceiveGazeData
 * runs ComputeEyesPosition, ComputeEyeSize and SyncEyesPositioningParameters in that order,
 * because the last step reads the raw points the first one wrote. Distance is averaged over the
 * three newest valid samples, and each eye keeps a ten-entry point history, null where missing,
 * used to extrapolate across untracked frames. Reset clears both histories but leaves EyeSize and
 * the current positions as they were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Core.EyePositioning
{
    public class EyesPositioningParametersCalculator : IEyesPositioningParametersCalculator
    {
        /// <summary>
        /// Eye sizes for the comfortable band and the two limits; ComputeEyeSize interpolates
        /// between them outside the band and truncates the result to an int.
        /// </summary>
        private const int DefEyeSize = 20;
        private const int SmallEyeSize = 7;
        private const int BigEyeSize = 30;

        /// <summary>
        /// Normalized distance bands: 0.2 to 0.8 is the comfortable band, with linear ramps from
        /// there toward 0 and 1 in both the eye size and the color helpers.
        /// </summary>
        private const double MinDistance = 0;
        private const double CloseMinDistance = 0.2;
        private const double CloseMaxDistance = 1 - CloseMinDistance;
        private const double MaxDistance = 1;

        // Velocity Extrapolation
        private const int TobiiRexFrequency = 30;
        /// <summary>
        /// Length of each per-eye point history; once a list would exceed ten entries the oldest is
        /// dropped, so extrapolation looks back at most ten samples.
        /// </summary>
        private const int MaxCountOfExtrapolatedGazeDataPosition = 10;

        /// <summary>
        /// Number of valid distance samples averaged by TryComputeDistance.
        /// </summary>
        private const int BufferSize = 3;

        /// <summary>
        /// Gray level 50, the lower end of the 50 to 255 ramps in EyeSizeToEyeColor.
        /// </summary>
        private static readonly Color VeryDarkGray = Color.FromRgb(50, 50, 50);

        /// <summary>
        /// Never empty, because the constructor and Reset both seed it with 0.5. The seed takes
        /// part in averages until three real samples have pushed it out.
        /// </summary>
        private readonly Queue<double> _distanceHistory;

        /// <summary>
        /// Per-eye histories of the points ComputeEyesPosition produced, oldest first, with null
        /// for frames where that eye was missing.
        /// </summary>
        private readonly List<Point?> _latestLeftEyePoints;
        private readonly List<Point?> _latestRightEyePoints;

        public EyesPositioningParametersCalculator()
        {
            _distanceHistory = new Queue<double>(BufferSize);
            _distanceHistory.Enqueue(0.5);

            _latestLeftEyePoints = new List<Point?>();
            _latestRightEyePoints = new List<Point?>();
        }

        /// <summary>
        /// Starts at 0 and changes only when a sample yields a valid distance; otherwise the
        /// previous size is kept.
        /// </summary>
        public int EyeSize { get; private set; }
        public Point? LeftEyePosition { get; private set; }
        public Point? RightEyePosition { get; private set; }

        public void ReceiveGazeData(EyePositionData eyePos)
        {
            ComputeEyesPosition(eyePos);
            ComputeEyeSize(eyePos);
            SyncEyesPositioningParameters();
        }

        public void Reset()
        {
            // Reseeds with 0.5 rather than leaving the queue empty, so Distance never averages an
            // empty sequence, which would throw.
            _distanceHistory.Clear();
            _distanceHistory.Enqueue(0.5);

            _latestLeftEyePoints.Clear();
            _latestRightEyePoints.Clear();
        }

        private void ComputeEyeSize(EyePositionData eyePos)
        {
            // When no valid distance is available the size is left unchanged.
            if (TryComputeDistance(eyePos, out var distance))
            {
                if (distance <= MinDistance)
                    EyeSize = BigEyeSize;
                else if (distance < CloseMinDistance)
                {
                    // Near ramp from 30 at distance 0 down to 20 at 0.2: distance 0.1 gives 30 -
                    // 10 * 0.5 = 25.
                    var eyeSizeNorm = BigEyeSize - (BigEyeSize - DefEyeSize) * ((distance - MinDistance) / CloseMinDistance);
                    EyeSize = (int)eyeSizeNorm;
                }
                else if (distance <= CloseMaxDistance)
                    EyeSize = DefEyeSize;
                else if (distance < MaxDistance)
                {
                    // Far ramp from 20 at 0.8 down to 7 at 1: distance 0.9 gives 20 - 13 * 0.5 =
                    // 13.5, truncated to 13.
                    var eyeSizeNorm = DefEyeSize - (DefEyeSize - SmallEyeSize) * ((distance - CloseMaxDistance) / (MaxDistance - CloseMaxDistance));
                    EyeSize = (int)eyeSizeNorm;
                }
                else
                    EyeSize = SmallEyeSize;
            }
        }

        /// <summary>
        /// Average of the distance history, including the 0.5 seed until it has been displaced.
        /// </summary>
        public double Distance => _distanceHistory.Average();

        /// <summary>
        /// Maps a normalized distance to a gray: white inside 0.2..0.8, dark gray (50) at or beyond
        /// 0 and 1, and a linear ramp between. For 0.1, 50 + 205 * 0.5 = 152.5 gives 152. For 0.9
        /// the far ramp divides by 0.2, which equals 1 - 0.8, so it also gives 152.
        /// </summary>
        public static Color EyeSizeToEyeColor(double normalizedDistance)
        {
            const double minDistance = CloseMinDistance;
            const double maxDistance = CloseMaxDistance;

            if (normalizedDistance >= minDistance && normalizedDistance <= maxDistance)
            {
                return Colors.White;
            }

            if (normalizedDistance <= 0 || normalizedDistance >= 1)
            {
                return VeryDarkGray;
            }

            if (normalizedDistance > 0 && normalizedDistance < minDistance)
            {
                var value = (byte) (50 + 205 * (normalizedDistance / minDistance));
                return Color.FromRgb(value, value, value);
            }

            if (normalizedDistance > maxDistance && normalizedDistance < 1)
            {
                var value = (byte) (50 + 205 * ((1 - normalizedDistance) / minDistance));
                return Color.FromRgb(value, value, value);
            }

            // Reached only by NaN, which fails every comparison above.
            throw new ArgumentException("This should never happen. Value of distance: " + normalizedDistance,
                nameof(normalizedDistance));
        }

        /// <summary>
        /// Returns a darkening amount from 0 to 255, not a percentage, that grows as the eye point
        /// nears any edge of the unit square. X is clamped to 0 below 0.1 and to 1 above 0.9, and
        /// rescaled from 0.1..0.9 to 0..1 in between; Y is used as is.
        /// </summary>
        public static double GetColorDarkening(Point? eyePosition)
        {
            const double minDistance = CloseMinDistance;
            var maxDarkening = (double) 255;

            double distanceFromScreenBound;
            if (eyePosition.HasValue)
            {
                var distanceFromLeft = eyePosition.Value.X;
                if (distanceFromLeft < 0.1)
                    distanceFromLeft = 0;
                else if (distanceFromLeft > 0.9)
                    distanceFromLeft = 1;
                else
                    distanceFromLeft = (distanceFromLeft - 0.1) / CloseMaxDistance; //Normalize
                // Distance to the nearest of the four edges; X 0.5 and Y 0.1 give 0.1.
                distanceFromScreenBound = Math.Min(Math.Min(distanceFromLeft, 1 - distanceFromLeft),
                    Math.Min(eyePosition.Value.Y, 1 - eyePosition.Value.Y));
            }
            else
            {
                // No eye point means no darkening.
                distanceFromScreenBound = double.MaxValue;
            }

            double darkeningPercentage;
            // Covers points on or outside an edge, including a raw Y outside 0..1.
            if (distanceFromScreenBound <= 0)
            {
                darkeningPercentage = maxDarkening;
            }
            else if (distanceFromScreenBound < minDistance)
            {
                // Linear from 0 at 0.2 up to 255 at the edge: 0.1 gives (0.2 - 0.1) / 0.2 * 255 =
                // 127.5.
                darkeningPercentage = (minDistance - distanceFromScreenBound) / minDistance * maxDarkening;
            }
            else
            {
                darkeningPercentage = 0;
            }

            return darkeningPercentage;
        }

        private bool TryComputeDistance(EyePositionData eyePos, out double distance)
        {
            // Takes the mean Z of both eyes when both are tracked and the Z of the single tracked
            // eye otherwise. A null sample or no tracked eye gives 0.
            var normalizedDistance = eyePos == null
                ? 0
                : eyePos.HasLeftEyePosition && eyePos.HasRightEyePosition
                    ? eyePos.LeftEyeNormalized.Z * 0.5f + eyePos.RightEyeNormalized.Z * 0.5f
                    : eyePos.HasLeftEyePosition
                        ? eyePos.LeftEyeNormalized.Z
                        : eyePos.HasRightEyePosition
                            ? eyePos.RightEyeNormalized.Z
                            : 0;

            // Zero or near-zero distances count as missing: the history is left untouched and the
            // method reports failure with distance 0.
            if (normalizedDistance > 0.000001f)
            {
                _distanceHistory.Enqueue(normalizedDistance);

                // Trims to the three newest entries. With [0.5, 0.4, 0.6] and a new 0.7, 0.5 is
                // dropped and the average is (0.4 + 0.6 + 0.7) / 3, about 0.567.
                var surplus = _distanceHistory.Count - BufferSize;
                for (var i = 0; i < surplus; i++)
                    _distanceHistory.Dequeue();

                var cumulativeNormalizedDistance = 0.0;
                foreach (var distanceMeasure in _distanceHistory)
                    cumulativeNormalizedDistance += distanceMeasure;

                var averageNormalizedDistance = cumulativeNormalizedDistance / _distanceHistory.Count;

                distance = averageNormalizedDistance;
                return true;
            }

            distance = 0;
            return false;
        }

        private void ComputeEyesPosition(EyePositionData eyePos)
        {
            // Points for both eyes are built even when one is flagged missing; the flags below
            // decide which are used, and Z is dropped.
            var temporaryLeftGazeData = new Vector3(eyePos.LeftEyeNormalized.X, eyePos.LeftEyeNormalized.Y, eyePos.LeftEyeNormalized.Z);
            var temporaryRightGazeData = new Vector3(eyePos.RightEyeNormalized.X, eyePos.RightEyeNormalized.Y, eyePos.RightEyeNormalized.Z);
            // Mirrors X across the middle of the unit range: 0.3 becomes 0.7.
            temporaryLeftGazeData.X = 1 - temporaryLeftGazeData.X;
            temporaryRightGazeData.X = 1 - temporaryRightGazeData.X;
            var rightPoint = new Point(temporaryRightGazeData.X, temporaryRightGazeData.Y);
            var leftpoint = new Point(temporaryLeftGazeData.X, temporaryLeftGazeData.Y);

            if (eyePos.HasLeftEyePosition && eyePos.HasRightEyePosition)
            {
                // Sides are swapped along with the mirroring: the sensor's right eye becomes
                // LeftEyePosition and its left eye RightEyePosition, also in the one-eye cases
                // below.
                LeftEyePosition = rightPoint;
                RightEyePosition = leftpoint;
            }
            else
            {
                if (eyePos.HasLeftEyePosition)
                {
                    LeftEyePosition = null;
                    RightEyePosition = leftpoint;
                }
                else if (eyePos.HasRightEyePosition)
                {
                    LeftEyePosition = rightPoint;
                    RightEyePosition = null;
                }
                else
                {
                    LeftEyePosition = null;
                    RightEyePosition = null;
                }
            }

        }

        private void SyncEyesPositioningParameters()
        {
            // Reads the raw points just written by ComputeEyesPosition; both are overwritten below
            // by the extrapolated values.
            var rawLeftPoint = LeftEyePosition;
            var rawRightPoint = RightEyePosition;

            // Store all data in a list
            _latestLeftEyePoints.Add(rawLeftPoint);
            // Nulls are stored too, so gaps keep their place in the history and the number of
            // frames since the last valid point stays measurable.
            if (_latestLeftEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
            {
                _latestLeftEyePoints.RemoveAt(0);
            }
            _latestRightEyePoints.Add(rawRightPoint);
            if (_latestRightEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
            {
                _latestRightEyePoints.RemoveAt(0);
            }

            // Update latest data points
            LeftEyePosition = ExtrapolatePosition(_latestLeftEyePoints);
            RightEyePosition = ExtrapolatePosition(_latestRightEyePoints);
        }

        /// <summary>
        /// Returns the newest point when it is present. Otherwise it projects the last two valid
        /// points forward linearly by the number of frames since the newer one. It returns null
        /// when fewer than two valid points remain in the window.
        /// </summary>
        private static Point? ExtrapolatePosition(List<Point?> latestPoints)
        {
            
            if (latestPoints.Count == 0)
            {
                return null;
            }

            var lastPoint = latestPoints.Last();

            if (!lastPoint.HasValue)
            {
                var pointList = latestPoints.Where(p => p.HasValue).Select(p => p.Value).ToList();

                // After tracking stops, extrapolation continues only until the older of the two
                // valid points leaves the ten-entry window.
                if (pointList.Count <= 1)
                    return null;

                var prevPoint = pointList.Last();
                var beforePoint = pointList.ElementAt(pointList.Count - 2);

                // Use indexes instead
                var prevIndex = latestPoints.FindLastIndex(p => p.HasValue && p.Value.X.Equals(prevPoint.X) && p.Value.Y.Equals(prevPoint.Y));
                // Indexes come from coordinate matches: the last match for the newer point and the
                // nearest earlier one for the older, so the gap is at least 1. With X 0.4 at index 6,
                // 0.5 at index 7 and the newest index 9, X = 0.5 + 0.1 * 2 / 1 = 0.7. The result is
                // not clamped to 0..1.
                var beforeIndex = latestPoints.FindLastIndex(prevIndex - 1, p => p.HasValue && p.Value.X.Equals(beforePoint.X) && p.Value.Y.Equals(beforePoint.Y));

                // Calculate current frame compared to previous frame
                var timeDifference = latestPoints.Count - 1 - prevIndex;

                // Calculate time between last known point and the one at the start of the diff (counting backtracks included!)
                var indexDifference = (prevIndex - beforeIndex);

                // Extrapolate point by distance multiplied by our factor
                return new Point
                {
                    X = prevPoint.X + (prevPoint.X - beforePoint.X) * timeDifference / indexDifference,
                    Y = prevPoint.Y + (prevPoint.Y - beforePoint.Y) * timeDifference / indexDifference
                };
            }
            else
            {
                // A present newest point is returned as is, without smoothing.
                return latestPoints.Last();
            }
            
        }
    }
}
