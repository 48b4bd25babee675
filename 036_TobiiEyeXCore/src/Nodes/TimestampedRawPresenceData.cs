/*
 * Raw presence data paired with its timestamp; both are set once in the constructor.
 */
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    class TimestampedRawPresenceData : ITimestampedData<RawPresenceData>
    {
        public double Timestamp { get; private set; }

        public RawPresenceData Data { get; private set; }

        public TimestampedRawPresenceData(double timestamp, RawPresenceData data)
        {
            Timestamp = timestamp;
            Data = data;
        }
    }
}
