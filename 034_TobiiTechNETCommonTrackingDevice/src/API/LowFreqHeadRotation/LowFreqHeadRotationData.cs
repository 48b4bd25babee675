using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadRotation
{
    /// <summary>
    /// Rotation sample whose single Validity covers all three axes.
    /// </summary>
    public class LowFreqHeadRotationData
    {
        public Timestamp Timestamp { get; set; }
        public Validity Validity { get; set; }
        public Vector3 Rotation { get; set; }
    }
}
