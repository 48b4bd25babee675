/*
 * Immutable pair of a millisecond timestamp and a low-frequency head-position sample, created by
 * the raw data node and read by the director.
 */
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    internal class TimestampedLowFreqHeadPositionInfoData : ITimestampedData<LowFreqHeadPositionInfoData>
    {
        public TimestampedLowFreqHeadPositionInfoData(double timestamp, LowFreqHeadPositionInfoData data)
        {
            Timestamp = timestamp;
            Data = data;
        }

        public double Timestamp { get; }
        public LowFreqHeadPositionInfoData Data { get; }
    }
}
