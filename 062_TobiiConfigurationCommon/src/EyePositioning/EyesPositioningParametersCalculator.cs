/*
 * Turns a stream of user-position samples into a point for each eye, an eye size and a status that
 * tells the user how to move. Each ReceiveUserPositionData call updates positions first, then
 * size, then status, because the status reads the other two. Positions come from an 11-sample
 * history per eye that holds or extrapolates an eye briefly after it is lost. Size comes from a
 * 3-sample moving average of depth. Init clears all histories and outputs, so tracking restarts
 * with no eyes and size 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.EyePositioning
{
    public class EyesPositioningParametersCalculator : IEyesPositioningParametersCalculator
    {
        private const double ValidTrackBoxPlaneInPercent = .8;
        /// <summary>
        /// Normalized depth bands: up to 0.2 the eye is biggest, from 0.4 to 0.65 it is default,
        /// and from 0.8 it is smallest, with linear ramps in between.
        /// </summary>
        private const double MinDistance = 0.2;

        private const double MaxDistance = 0.8;

        public const int DefaultEyeSize = 50;
        public const int SmallEyeSize = 25;
        public const int BigEyeSize = 100;
        private const double FarEdge = 0.65;
        private const double CloseEdge = 0.4;

        public const int Frequency = 33;
        private const int MaxCountOfExtrapolatedGazeDataPosition = 11;
        private const int BufferSize = 3;

        private readonly Queue<double> _distanceHistory;
        private readonly double _eyesSizeCloseLineM;
        private readonly double _eyesSizeFarLineM;
        private readonly List<Point?> _latestLeftEyePoints; 
        private readonly List<Point?> _latestRightEyePoints;

        private readonly double _xyMin;
        private readonly double _xyMax;


        public EyesPositioningParametersCalculator()
        {
            _distanceHistory = new Queue<double>(BufferSize);
            _latestLeftEyePoints = new List<Point?>();
            _latestRightEyePoints = new List<Point?>();

            // Slopes of the two ramps: the far side is (50 - 25) / 0.15 ≈ 166.7 size units per
            // depth unit, and the close side is (100 - 50) / 0.2 = 250.
            _eyesSizeFarLineM = (DefaultEyeSize - SmallEyeSize) / (MaxDistance - FarEdge);
            _eyesSizeCloseLineM = (BigEyeSize - DefaultEyeSize) / (CloseEdge - MinDistance);

            // The central 80% of the box counts as valid, which gives a margin of 0.1; X or Y at
            // or below 0.1, or at or above 0.9, yields a move status.
            _xyMin = (1 - ValidTrackBoxPlaneInPercent) / 2;
            _xyMax = _xyMin + ValidTrackBoxPlaneInPercent;
        }

        #region IEyesPositioningParametersCalculator

        public int EyeSize { get; private set; }

        public Point? LeftEyePosition { get; private set; }

        public EyesPositionStatus Status { get; private set; }

        public Point? RightEyePosition { get; private set; }

        public void Init()
        {
            Clear();
        }

        #endregion

        public void ReceiveUserPositionData(IUserPositionGuideData userPositionGuide)
        {
            ComputeEyesPosition(userPositionGuide);
            ComputeEyeSize(userPositionGuide);
            ComputeEyesPositionStatus();
        }

        private static Point ConvertToPoint(Vector3 eyePositionInTrackBoxNormalized)
        {
            // Mirrors X: x - (x - 0.5) * 2 equals 1 - x, so 0.2 becomes 0.8; Y is kept and depth Z
            // is dropped.
            return new Point(eyePositionInTrackBoxNormalized.X - (eyePositionInTrackBoxNormalized.X - .5) * 2, eyePositionInTrackBoxNormalized.Y);
        }

        private void ComputeEyeSize(IUserPositionGuideData userPositionGuide)
        {
            double distance;
            // With neither eye present, the size keeps its previous value instead of resetting.
            if (!TryComputeDistance(userPositionGuide, out distance))
            {
                return;
            }

            if (distance <= MinDistance)
                EyeSize = BigEyeSize;
            else if (distance > FarEdge && distance < MaxDistance)
            {
                // Far ramp: a smoothed distance of 0.7 gives 50 - 166.7 * 0.05 ≈ 41.67, rounded up
                // to 42.
                EyeSize = (int)Math.Ceiling(DefaultEyeSize - _eyesSizeFarLineM * (distance - FarEdge));
            }
            else if (distance >= CloseEdge && distance <= FarEdge)
                EyeSize = DefaultEyeSize;
            else if (distance < CloseEdge && distance > MinDistance)
            {
                // Close ramp: a distance of 0.3 gives 50 + 250 * 0.1 = 75.
                EyeSize = (int)Math.Ceiling(DefaultEyeSize + _eyesSizeCloseLineM * (CloseEdge - distance));
            }
            else if (distance >= MaxDistance)
                EyeSize = SmallEyeSize;
        }

        private bool TryComputeDistance(IUserPositionGuideData userPositionGuide, out double distance)
        {
            List<double> allDistances = new List<double>();

            if (userPositionGuide.LeftPositionNormalized.HasValue)
            {
                allDistances.Add(userPositionGuide.LeftPositionNormalized.Value.Z);
            }

            if (userPositionGuide.RightPositionNormalized.HasValue)
            {
                allDistances.Add(userPositionGuide.RightPositionNormalized.Value.Z);
            }

            if (allDistances.Any())
            {
                // Both eyes' depths are averaged into one sample, then the queue is trimmed to the
                // last three, because the constructor's capacity only sizes the queue. For
                // example, samples 0.4, 0.5 and 0.55 give a distance of about 0.483.
                _distanceHistory.Enqueue(allDistances.Average());
                while (_distanceHistory.Count > BufferSize)
                {
                    _distanceHistory.Dequeue();
                }

                distance = _distanceHistory.Average();

                return true;
            }

            distance = 0.0;
            return false;
        }

        private void ComputeEyesPosition(IUserPositionGuideData userPositionGuide)
        {
            var leftEyePosition = userPositionGuide.LeftPositionNormalized.HasValue
                ? ConvertToPoint(userPositionGuide.LeftPositionNormalized.Value)
                : (Point?) null;
            var rightEyePosition = userPositionGuide.RightPositionNormalized.HasValue
                ? ConvertToPoint(userPositionGuide.RightPositionNormalized.Value)
                : (Point?) null;

            SyncEyesPositioningParameters(leftEyePosition, rightEyePosition);
        }

        private void ComputeEyesPositionStatus()
        {
            // Checks run in priority order and the first match wins: no eyes, then depth (size 25
            // or less, or 100 or more), then the X margins, then the Y margins. An eye with no
            // position is skipped in the margin tests.
            Status = EyesPositionStatus.Valid;
            if (!LeftEyePosition.HasValue && !RightEyePosition.HasValue)
            {
                Status = EyesPositionStatus.CannotTrackEyes;
            }
            else if (EyeSize <= SmallEyeSize)
            {
                Status = EyesPositionStatus.MoveCloser;
            }
            else if (EyeSize >= BigEyeSize)
            {
                Status = EyesPositionStatus.LeanBack;
            }
            else if ((LeftEyePosition.HasValue && LeftEyePosition.Value.X <= _xyMin) || (RightEyePosition.HasValue && RightEyePosition.Value.X <= _xyMin))
            {
                Status = EyesPositionStatus.MoveRight;
            }
            else if ((RightEyePosition.HasValue && RightEyePosition.Value.X >= _xyMax) || (LeftEyePosition.HasValue && LeftEyePosition.Value.X >= _xyMax))
            {
                Status = EyesPositionStatus.MoveLeft;
            }
            else if ((RightEyePosition.HasValue && RightEyePosition.Value.Y <= _xyMin) || (LeftEyePosition.HasValue && LeftEyePosition.Value.Y <= _xyMin))
            {
                Status = EyesPositionStatus.MoveDown;
            }
            else if ((RightEyePosition.HasValue && RightEyePosition.Value.Y >= _xyMax) || (LeftEyePosition.HasValue && LeftEyePosition.Value.Y >= _xyMax))
            {
                Status = EyesPositionStatus.MoveUp;
            }
        }

        /// <summary>
        /// Size 0 is outside every band, and EyeSizeToEyeColor maps it to dark gray.
        /// </summary>
        private void Clear()
        {
            _latestLeftEyePoints.Clear();
            _latestRightEyePoints.Clear();
            _distanceHistory.Clear();

            EyeSize = 0;
            LeftEyePosition = null;
            RightEyePosition = null;
            Status = EyesPositionStatus.CannotTrackEyes;
        }

        private void SyncEyesPositioningParameters(Point? leftEyePosition, Point? rightEyePosition)
        {
            // Null samples are kept too, so a run of nulls after the last real point counts the
            // frames since the eye was lost; each list holds at most 11 entries.
            _latestLeftEyePoints.Add(leftEyePosition);
            if (_latestLeftEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
            {
                _latestLeftEyePoints.RemoveAt(0);
            }

            _latestRightEyePoints.Add(rightEyePosition);
            if (_latestRightEyePoints.Count > MaxCountOfExtrapolatedGazeDataPosition)
            {
                _latestRightEyePoints.RemoveAt(0);
            }

            LeftEyePosition = ExtrapolatePosition(_latestLeftEyePoints);
            RightEyePosition = ExtrapolatePosition(_latestRightEyePoints);
        }

        /// <summary>
        /// Returns the newest sample when there is one; otherwise it extrapolates linearly from the
        /// last two known points to the current frame. With only one known point, that point is
        /// held. Once 11 nulls in a row fill the list, the eye becomes null, so an eye survives 10
        /// missing updates.
        /// </summary>
        private static Point? ExtrapolatePosition(List<Point?> latestPoints)
        {
            if (latestPoints.Count == 0)
                return null;
            if (latestPoints.Last() != null)
                return latestPoints.Last();

            var pointsWithValues = latestPoints.Where(p => p.HasValue).Select(p => p.Value).ToList();

            if (pointsWithValues.Count == 0)
                return null;
            if (pointsWithValues.Count == 1)
                return pointsWithValues.Last();

            var p1 = pointsWithValues.Last();
            var p2 = pointsWithValues.ElementAt(pointsWithValues.Count - 2);
            // Points are located by value, so p2 is searched backward from just before p1 to find
            // its nearest occurrence.
            var indexOfP1 = latestPoints.FindLastIndex(p => p != null && p.Value.X.Equals(p1.X) && p.Value.Y.Equals(p1.Y));
            var indexOfP2 = latestPoints.FindLastIndex(indexOfP1 - 1, p => p != null && p.Value.X.Equals(p2.X) && p.Value.Y.Equals(p2.Y));
            // y is the number of frames since p1 and k the number between p2 and p1. With p2 =
            // (0.4, 0.5) at index 7, p1 = (0.5, 0.5) at index 8 and a count of 11, y = 2, k = 1
            // and X = 0.5 + 0.1 * 2 = 0.7, which is then clamped into 0..1.
            var y = latestPoints.Count - 1 - indexOfP1;
            var k = indexOfP1 - indexOfP2;

            return new Point
            {
                X = p1.X + (p1.X - p2.X) * y / k,
                Y = p1.Y + (p1.Y - p2.Y) * y / k
            }.AdjustPointToBounderies(0,1,0,1);
        }
    }
}
