/*
 * Turns eye position samples into display parameters for a head-positioning view: a mirrored 2D
 * point per eye and an eye size that shrinks with distance from the tracker. It also offers static
 * helpers for a gray level and an edge darkening value. Each ReceiveGazeData call sets raw eye
 * points, then the smoothed distance and eye size, then runs the points through a short history
 * that extrapolates a missing eye. Distance is the mean of the last three positive normalized Z
 * values, seeded with 0.5. Reset restores that seed and clears both point histories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Mathematics;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

namespace Tobii.EyeX.Interaction.Foundation.EyePositioning
{
    public class EyesPositioningParametersCalculator : IEyesPositioningParametersCalculator
    {
        public EyesPositioningParametersCalculator()
        {
            // The argument is only the initial capacity; the trimming loop in TryComputeDistance
            // is what keeps the depth at three.
            _distanceHistory = new Queue<double>(MaximumMemoryDepth);
            // The seed keeps Average defined before any sample arrives and pulls early readings
            // toward mid-range, e.g. a first sample of 0.8 gives (0.5 + 0.8) / 2 = 0.65.
            _distanceHistory.Enqueue(MaxDistance / 2);
            _latestLeftEyePoints = new List<Point?>();
            _latestRightEyePoints = new List<Point?>();
        }

        /// <summary>
        /// Order matters: SyncEyesPositioningParameters reads the raw positions set by
        /// ComputeEyesPosition and overwrites them with extrapolated ones.
        /// </summary>
        public void ReceiveGazeData(EyePositionData eyePos)
        {
            ComputeEyesPosition(eyePos);
            ComputeEyeSize(eyePos);
            SyncEyesPositioningParameters();
        }

        public void Reset()
        {
            _distanceHistory.Clear();
            _distanceHistory.Enqueue(MaxDistance / 2);
            _latestLeftEyePoints.Clear();
            _latestRightEyePoints.Clear();
        }

        /// <summary>
        /// Maps the smoothed distance to a size piecewise: 30 at or below 0, shrinking linearly
        /// from 30 to 20 up to 0.2, 20 from 0.2 to 0.8, shrinking from 20 to 7 up to 1.0, and 7
        /// beyond that.
        /// </summary>
        private void ComputeEyeSize(EyePositionData eyePos)
        {
            double distance;
            // Without a positive distance sample, EyeSize keeps its previous value.
            if (!TryComputeDistance(eyePos, out distance))
                return;

            if (distance <= MinDistance)
            {
                EyeSize = BigEyeSize;
                return;
            }

            var range = CloseMinDistance - MinDistance;
            if (distance < CloseMinDistance)
            {
                // For example, a distance of 0.1 gives 30 - 10 * (0.1 / 0.2) = 25.
                var finalSize = BigEyeSize - BigEyeSizeRange * ((distance - MinDistance) / range);
                EyeSize = (int) finalSize;
                return;
            }

            if (distance <= CloseMaxDistance)
            {
                EyeSize = DefEyeSize;
                return;
            }

            range = MaxDistance - CloseMaxDistance;
            if (distance < MaxDistance)
            {
                // For example, a distance of 0.9 gives 20 - 13 * (0.1 / 0.2) = 13.5, which the
                // cast truncates to 13.
                var finalSize = DefEyeSize - SmallEyeSizeRange * ((distance - CloseMaxDistance) / range);
                EyeSize = (int) finalSize;
                return;
            }

            EyeSize = SmallEyeSize;
        }

        private bool TryComputeDistance(EyePositionData eyePos, out double distance)
        {
            // Uses the mean Z of both eyes or the Z of the one eye present. Null input or no eyes
            // gives 0, which the threshold below rejects.
            double tmpDist = eyePos == null
                ? 0
                : eyePos.HasLeftEyePosition && eyePos.HasRightEyePosition
                    ? (eyePos.LeftEyeNormalized.Z + eyePos.RightEyeNormalized.Z) / 2.0
                    : eyePos.HasLeftEyePosition
                        ? eyePos.LeftEyeNormalized.Z
                        : eyePos.HasRightEyePosition
                            ? eyePos.RightEyeNormalized.Z
                            : 0;

            // Only values above 1e-6 enter the history, so missing data never drags the average
            // toward zero.
            if (tmpDist > 1e-006f)
            {
                _distanceHistory.Enqueue(tmpDist);
                // Keeps the last three samples as a short moving average, e.g. 0.4, 0.5 and 0.6
                // average to 0.5.
                while (_distanceHistory.Count > MaximumMemoryDepth)
                {
                    _distanceHistory.Dequeue();
                }

                // Reports the averaged history, not the raw sample just added.
                distance = Distance;
                return true;
            }

            distance = 0.0;
            return false;
        }

        /// <summary>
        /// Flips X with 1 - X and then swaps the eyes, so the displayed left point comes from the
        /// tracker's right eye. For example, a tracker left eye at X 0.3 becomes the displayed
        /// right point at X 0.7.
        /// </summary>
        private void ComputeEyesPosition(EyePositionData eyePos)
        {
            var leftEyeNormalized = new Vector3(eyePos.LeftEyeNormalized.X,
                eyePos.LeftEyeNormalized.Y,
                eyePos.LeftEyeNormalized.Z);
            var rightEyeNormalized = new Vector3(eyePos.RightEyeNormalized.X,
                eyePos.RightEyeNormalized.Y,
                eyePos.RightEyeNormalized.Z);

            // Emulate the mirroring in the correct way, i.e. next to the camera
            leftEyeNormalized.X = 1 - leftEyeNormalized.X;
            rightEyeNormalized.X = 1 - rightEyeNormalized.X;

            //mirror on X axis
            var leftEye = new Point(rightEyeNormalized.X, rightEyeNormalized.Y);
            var rightEye = new Point(leftEyeNormalized.X, leftEyeNormalized.Y);

            // Because of the swap, each displayed point is kept only when the tracker eye it came
            // from is present; a present tracker left eye sets only the displayed right point.
            if (eyePos.HasLeftEyePosition && eyePos.HasRightEyePosition)
            {
                LeftEyePosition = leftEye;
                RightEyePosition = rightEye;
            }
            else if (eyePos.HasLeftEyePosition)
            {
                LeftEyePosition = null;
                RightEyePosition = rightEye;
            }
            else if (eyePos.HasRightEyePosition)
            {
                LeftEyePosition = leftEye;
                RightEyePosition = null;
            }
            else
            {
                LeftEyePosition = null;
                RightEyePosition = null;
            }
        }

        /// <summary>
        /// Appends the raw points, nulls included, to per-eye histories of at most ten entries.
        /// Each displayed point is then replaced by the extrapolated result.
        /// </summary>
        private void SyncEyesPositioningParameters()
        {
            var tmpLeftEye = LeftEyePosition;
            var tmpRightEye = RightEyePosition;

            _latestLeftEyePoints.Add(tmpLeftEye);
            // RemoveAt(0) drops the oldest entry, so the list stays in time order.
            if (_latestLeftEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
                _latestLeftEyePoints.RemoveAt(0);

            _latestRightEyePoints.Add(tmpRightEye);
            if (_latestRightEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
                _latestRightEyePoints.RemoveAt(0);

            LeftEyePosition = ExtrapolatePosition(_latestLeftEyePoints);
            RightEyePosition = ExtrapolatePosition(_latestRightEyePoints);
        }

        /// <summary>
        /// Returns the newest point when it is present. Otherwise it continues the motion between
        /// the last two valid points linearly over the number of trailing missing samples. The
        /// result is not limited to the 0 to 1 range.
        /// </summary>
        private static Point? ExtrapolatePosition(List<Point?> latestPoints)
        {
            if (latestPoints.Count == 0)
                return null;

            if (latestPoints.Last() != null)
                return latestPoints.Last();

            // list of valid points of eye position
            var latestValidPoints = latestPoints.Where(p => p != null).Select(p => p.Value).ToList();

            if (latestValidPoints.Count <= 1)
            {
                // we need minimum 2 points to extrapolate
                return null;
            }

            var last = latestValidPoints.Last();
            var secondToLast = latestValidPoints.ElementAt(latestValidPoints.Count - 2);

            // index of last valid point
            var indexOfLast = latestPoints.FindLastIndex(p => p != null && p.Value.X.Equals(last.X) && p.Value.Y.Equals(last.Y));

            // index of second to last valid point
            var indexOfSecondToLast = latestPoints.FindLastIndex(indexOfLast - 1, p => p != null && p.Value.X.Equals(secondToLast.X) && p.Value.Y.Equals(secondToLast.Y));

            // For example, the history [A, null, B, null, null] with A = (0.4, 0.5) and B = (0.5,
            // 0.5) gives indexOfLast 2, indexOfSecondToLast 0, steps 2 and stepsPointToEnd 2. So X
            // = 0.5 + 0.1 * 2 / 2 = 0.6.
            var stepsPointToEnd = latestPoints.Count - 1 - indexOfLast;
            var steps = indexOfLast - indexOfSecondToLast;

            return new Point
            {
                X = last.X + (last.X - secondToLast.X) * stepsPointToEnd / steps,
                Y = last.Y + (last.Y - secondToLast.Y) * stepsPointToEnd / steps
            };
        }

        /// <summary>
        /// Maps a normalized distance to a gray level: white inside 0.2 to 0.8, gray 50 at or
        /// beyond 0 and 1, and a ramp in between.
        /// </summary>
        public static Color EyeSizeToEyeColor(double normalizedDistance)
        {
            if (normalizedDistance >= CloseMinDistance && normalizedDistance <= CloseMaxDistance)
                return Colors.White;

            if (normalizedDistance <= MinDistance || normalizedDistance >= MaxDistance)
                return VeryDarkGray;

            if (normalizedDistance > MinDistance && normalizedDistance < CloseMinDistance)
            {
                // Ramps from 50 toward 255, e.g. 0.1 gives a ratio of 0.5, so 205 * 0.5 + 50 =
                // 152.5, which becomes 152 as a byte.
                var rangeDistance = (normalizedDistance) / CloseMinDistance;
                var ratio = (byte)((MaxColorRange - MinColorRange) * rangeDistance + MinColorRange); ;
                return Color.FromRgb(ratio, ratio, ratio);
            }

            if (normalizedDistance > CloseMaxDistance && normalizedDistance < MaxDistance)
            {
                // Mirrors the near ramp, measured from 1.0. Dividing by CloseMinDistance matches
                // the band width because both outer bands are 0.2 wide, e.g. 0.9 also gives 152.
                var rangeDistance = (MaxDistance - normalizedDistance) / CloseMinDistance;
                var ratio = (byte)((MaxColorRange - MinColorRange) * rangeDistance + MinColorRange);
                return Color.FromRgb(ratio, ratio, ratio);
            }

            // Reached only for NaN, because every other double falls into one of the ranges above.
            throw new ArgumentException($"This should never happen. Value of distance: {normalizedDistance}", nameof(normalizedDistance));
        }

        /// <summary>
        /// Returns a darkening from 0 to 255 by how close a normalized eye point is to the nearest
        /// edge: 255 at or past an edge, falling linearly to 0 at 0.2 or more. A null point gives
        /// 0.
        /// </summary>
        public static double GetColorDarkening(Point? eyePosition)
        {
            // that determines the radius of the darkening
            const double maximumDarkeningDistance = CloseMinDistance;
            const double maximumColor = 255.0;

            double distanceToLimit;
            if (eyePosition != null)
            {
                var point = eyePosition.Value;

                // transforming 0.1 to 0 and 0.9 to 1 in order to avoid very small darkening and allow more space to position head
                if (point.X < 0.1)
                    point.X = 0;
                else if (point.X > 0.9)
                    point.X = 1;
                else
                    point.X = (point.X - 0.1) / 0.8;

                // Only X is stretched; Y is used as is. For example, the point (0.5, 0.1) has
                // distance 0.1, giving (0.2 - 0.1) / 0.2 * 255 = 127.5.
                distanceToLimit = Math.Min(
                    Math.Min(point.X, 1 - point.X),
                    Math.Min(point.Y, 1 - point.Y));
            }
            else
            {
                // no darkening if there is no point
                distanceToLimit = double.MaxValue;
            }

            double colorDarkening;
            // Y values outside 0 to 1 produce a negative distance and also get full darkening.
            if (distanceToLimit <= 0)
            {
                // darkness (max value)
                colorDarkening = maximumColor;
            }
            else
            {
                // no mask at all if out of range
                colorDarkening = distanceToLimit < maximumDarkeningDistance
                    ? ((maximumDarkeningDistance - distanceToLimit) / maximumDarkeningDistance) * maximumColor
                    : 0;
            }

            return colorDarkening;
        }

        private static readonly Color VeryDarkGray = Color.FromRgb(50, 50, 50);

        private const int DefEyeSize = 20;
        /// <summary>
        /// C# constants may refer to later constants: SmallEyeSize is 7 and BigEyeSize is 30.
        /// </summary>
        private const int SmallEyeSize = DefEyeSize - SmallEyeSizeRange;
        private const int SmallEyeSizeRange = 13;
        private const int BigEyeSize = BigEyeSizeRange + DefEyeSize;
        private const int BigEyeSizeRange = 10;

        private const int TobiiRexFrequency = 30;
        /// <summary>
        /// Length of each eye's point history, which bounds how far back extrapolation can look.
        /// </summary>
        private const int MaxCountOfExtrapolatedGazeDataPosition = 10;

        private const double MinDistance = 0.0;
        private const double CloseMinDistance = 0.2;
        /// <summary>
        /// Evaluates to 0.8, so the normal band is 0.2 to 0.8.
        /// </summary>
        private const double CloseMaxDistance = MaxDistance - CloseMinDistance;
        private const double MaxDistance = 1.0;

        // Arbitrary maximum memory depth for smoothing of visual 
        private const int MaximumMemoryDepth = 3;

        private readonly Queue<double> _distanceHistory;
        private readonly List<Point?> _latestLeftEyePoints;
        private readonly List<Point?> _latestRightEyePoints;

        /// <summary>
        /// Recomputed on every read. The queue is never empty, because the seed or at least one
        /// sample is always kept.
        /// </summary>
        public double Distance => _distanceHistory.Average();
        /// <summary>
        /// Stays 0 until the first positive distance sample arrives.
        /// </summary>
        public int EyeSize { get; private set; }
        public Point? LeftEyePosition { get; private set; }
        public Point? RightEyePosition { get; private set; }
        /// <summary>
        /// Gray bounds used by both ramps in EyeSizeToEyeColor.
        /// </summary>
        private const int MinColorRange = 50;
        private const int MaxColorRange = 255; 
    }
}
