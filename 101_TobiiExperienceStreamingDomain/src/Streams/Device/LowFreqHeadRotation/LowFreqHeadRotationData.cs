/*
 * Holds a timestamped head rotation vector with one validity flag covering all three axes.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation
{
    public class LowFreqHeadRotationData
    {
        public Timestamp Timestamp { get; set; }
        public Validity Validity { get; set; }
        public Vector3 Rotation { get; set; }
    }
}
