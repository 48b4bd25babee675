using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition
{
    /// <summary>
    /// Position sample whose single Validity covers all three axes.
    /// </summary>
    public class LowFreqHeadPositionData
    {
        public Timestamp Timestamp { get; set; }
        public Validity Validity { get; set; }
        public Vector3 Position { get; set; }
    }
}
