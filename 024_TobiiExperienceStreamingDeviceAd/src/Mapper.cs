/*
 * Extension methods that convert Stream Engine validity and vector values into the types used by
 * the streaming domain layer.
 */
using Tobii.Experience.Streaming.DeviceAdapter.Device;
using Tobii.Tech.NETCommon.Mathematics;
using Validity = Tobii.Experience.Streaming.Domain.Streams.Device.Validity;
using tobii_validity_t = Tobii.StreamEngine.tobii_validity_t;
using TobiiVec3 = Tobii.StreamEngine.TobiiVector3;
using TobiiVec2 = Tobii.StreamEngine.TobiiVector2;

namespace Tobii.Experience.Streaming.DeviceAdapter
{
    /// <summary>
    /// Mapping from Stream Engine C# wrapper to intermediate layer.
    /// </summary>
    public static class Mapper
    {
        /// <summary>
        /// Only VALIDITY_VALID maps to Valid; every other value, including any not listed in the
        /// enum, maps to Invalid.
        /// </summary>
        public static Validity ToValidity(this tobii_validity_t validity)
        {
            if (validity != tobii_validity_t.VALIDITY_VALID)
                return Validity.Invalid;

            return Validity.Valid;
        }

        /// <summary>
        /// Copies the components one to one, with no scaling.
        /// </summary>
        public static Vector3 ToVector3(this TobiiVec3 value)
        {
            return new Vector3(value.x, value.y, value.z);
        }

        public static Vector2 ToVector2(this TobiiVec2 value)
        {
            return new Vector2(value.x, value.y);
        }
    }
}
