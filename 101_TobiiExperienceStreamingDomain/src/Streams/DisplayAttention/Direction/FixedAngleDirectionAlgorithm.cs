/*
 * Classifies head yaw against two fixed angles with hysteresis. A yaw magnitude above the
 * threshold gives Left or Right by its sign, a magnitude at or below the return threshold gives
 * Center, and anything in between keeps the caller's current direction. Position and screen size
 * are not used.
 */
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction
{
    internal sealed class FixedAngleDirectionAlgorithm : IDirectionAlgorithm
    {
        private readonly double _thresholdAngleRad;
        private readonly double _returnThresholdAngleRad;

        public FixedAngleDirectionAlgorithm(double thresholdAngleDegrees, double returnThresholdAngleDegrees)
        {
            // The settings are in degrees; they are converted once here so that ComputeDirection
            // compares radians directly.
            _thresholdAngleRad = MathHelper.ToRadians(thresholdAngleDegrees);
            _returnThresholdAngleRad = MathHelper.ToRadians(returnThresholdAngleDegrees);
        }

        public bool IsValidInput(HeadPositionData position, HeadRotationData rotation)
        {
            // Only the yaw is read, so position data may be null or invalid.
            return rotation != null && rotation.HeadRotationValidity.IsValidY;
        }

        public HeadDirectionResult ComputeDirection(HeadDirection currentHeadDirection,
            Vector3 position, Vector3 rotationRad, Size trackedScreenPhysicalSizeMm)
        {
            if (double.IsNaN(rotationRad.Y))
            {
                return HeadDirectionResult.Invalid;
            }

            var absYaw = System.Math.Abs(rotationRad.Y);
            // Magnitudes beyond π are reported as Invalid rather than being wrapped.
            if (absYaw > System.Math.PI)
            {
                return HeadDirectionResult.Invalid;
            }

            if (absYaw > _thresholdAngleRad)
            {
                return new HeadDirectionResult(rotationRad.Y > 0 ? HeadDirection.Left : HeadDirection.Right);
            }

            if (absYaw <= _returnThresholdAngleRad)
            {
                return new HeadDirectionResult(HeadDirection.Center);
            }

            // Hysteresis band: with a 20° threshold and a 10° return threshold, a yaw of 15° stays
            // Left after Left and stays Center after Center.
            return new HeadDirectionResult(currentHeadDirection);
        }
    }
}
