using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction
{
    /// <summary>
    /// Yaw threshold based on the screen's half width seen from the head distance, with separate
    /// scales for entering and exiting Center.
    /// </summary>
    internal sealed class DynamicAngleDirectionAlgorithm : IDirectionAlgorithm
    {
        private readonly double _enterScale;
        private readonly double _exitScale;
        private readonly double _centerScale;

        public DynamicAngleDirectionAlgorithm(double enterScale, double exitScale, double centerScale)
        {
            _enterScale = enterScale;
            _exitScale = exitScale;
            _centerScale = centerScale;
        }

        public bool IsValidInput(HeadPositionData position, HeadRotationData rotation)
        {
            // Position is required here, unlike the fixed-angle algorithm, because distance and
            // sideways offset are used.
            return position != null && rotation != null && position.Validity == Validity.Valid &&
                   rotation.HeadRotationValidity.IsValidY;
        }

        public HeadDirectionResult ComputeDirection(HeadDirection currentHeadDirection,
            Vector3 position, Vector3 rotationRad, Size trackedScreenPhysicalSizeMm)
        {
            if (double.IsNaN(position.X) || double.IsNaN(position.Z) || double.IsNaN(rotationRad.Y))
            {
                return HeadDirectionResult.Invalid;
            }

            var distance = position.Z;

            // Compute a dynamic threshold angle based on the
            // size of the active screen, and use a hysteresis scale to determine
            // the two angles replacing the one fixed entering/exiting angle.
            var halfWidth = trackedScreenPhysicalSizeMm.Width * 0.5;
            // Outside Center the enter scale applies, inside it the exit scale. Choosing different
            // thresholds for the two avoids flicker at the edge.
            var entering = currentHeadDirection != HeadDirection.Center;
            var hysteresisScale = entering ? _enterScale : _exitScale;
            // Example: a 600 mm wide screen, head at Z = 600 mm and scale 1.0 give Atan2(300,
            // 600), about 26.6 degrees.
            var thresholdAngleRad = System.Math.Atan2(halfWidth * hysteresisScale, distance);

            var absYaw = rotationRad.Y;
            var direction = HeadDirection.Invalid;
            // A yaw of magnitude PI or more leaves the direction Invalid, and the sideways check
            // below is skipped.
            if (System.Math.Abs(absYaw) < System.Math.PI)
            {
                if (System.Math.Abs(absYaw) >= thresholdAngleRad)
                {
                    // A positive yaw means Left and a negative yaw means Right.
                    direction = absYaw > 0.0 ? HeadDirection.Left : HeadDirection.Right;
                }
                else
                {
                    direction = HeadDirection.Center;
                }
            }

            // if we are looking at the center from the horizontal direction, check if the user
            // has turned the head but moved sideways such as to keep looking at the center.
            // in that case the actual attention is directed  off-center, though the angle is not representative.
            // the threshold is the same as the cross-over points when we actually enter or
            // exit the center from the previous algorithm.
            if (direction == HeadDirection.Center)
            {
                // Example: half width 300 mm with center scale 1.0 gives Right when the head sits
                // more than 300 mm right of the screen center.
                if (position.X > halfWidth * _centerScale)
                {
                    direction = HeadDirection.Right;
                }
                else if (position.X < -halfWidth * _centerScale)
                {
                    direction = HeadDirection.Left;
                }
            }

            return new HeadDirectionResult(direction);
        }
    }
}
