/*
 * Timestamped normalized left and right positions; either one is null when it has no value.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide
{
    public interface IUserPositionGuideData
    {
        Timestamp Timestamp { get;}
        Vector3? LeftPositionNormalized { get; }
        Vector3? RightPositionNormalized { get; }
    }
}
