/*
 * Holds a timestamped head position vector with a single validity flag for the whole sample.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition
{
    public class LowFreqHeadPositionData
    {
        public Timestamp Timestamp { get; set; }
        public Validity Validity { get; set; }
        public Vector3 Position { get; set; }
    }
}
