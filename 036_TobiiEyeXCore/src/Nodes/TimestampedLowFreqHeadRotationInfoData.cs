/*
 * Immutable pair of a millisecond timestamp and a low-frequency head-rotation sample, created by
 * the raw data node and read by the director.
 */
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    internal class TimestampedLowFreqHeadRotationInfoData : ITimestampedData<LowFreqHeadRotationInfoData>
    {
        public TimestampedLowFreqHeadRotationInfoData(double timestamp, LowFreqHeadRotationInfoData data)
        {
            Timestamp = timestamp;
            Data = data;
        }

        public double Timestamp { get; }
        public LowFreqHeadRotationInfoData Data { get; }
    }
}
