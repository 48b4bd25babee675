/*
 * Immutable user-position sample: a timestamp plus optional left and right positions, each null
 * when not supplied.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide
{
    public class UserPositionGuideData : IUserPositionGuideData
    {
        public Timestamp Timestamp { get; }

        public Vector3? LeftPositionNormalized { get; }

        public Vector3? RightPositionNormalized { get; }

        /// <summary>
        /// Either position may be omitted, and that property then stays null for the object's
        /// lifetime.
        /// </summary>
        public UserPositionGuideData(
            Timestamp timestamp,
            Vector3? leftPositionNormalized = null , 
            Vector3? rightPositionNormalized = null)
        {
            Timestamp = timestamp;
            LeftPositionNormalized = leftPositionNormalized;
            RightPositionNormalized = rightPositionNormalized;
        }
    }
}
