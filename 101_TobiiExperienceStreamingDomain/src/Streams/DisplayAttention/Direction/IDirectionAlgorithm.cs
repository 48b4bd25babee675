/*
 * Head-direction computation: first check that a position and rotation pair is valid, then compute
 * a direction from the current direction, the pose and the tracked screen size.
 */
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.DisplayAttention.Direction
{
    public interface IDirectionAlgorithm
    {
        bool IsValidInput(HeadPositionData position, HeadRotationData rotation);
        HeadDirectionResult ComputeDirection(HeadDirection currentHeadDirection, Vector3 position, Vector3 rotationRad, Size trackedScreenPhysicalSizeMm);
    }
}
