/*
 * Immutable pairing of head info data with the timestamp it was captured at.
 */
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    class TimestampedHeadInfoData : ITimestampedData<HeadInfoData>
    {
        public TimestampedHeadInfoData(double timestamp, HeadInfoData data)
        {
            Timestamp = timestamp;
            Data = data;
        }

        public double Timestamp { get; }

        public HeadInfoData Data { get; }
    }
}
