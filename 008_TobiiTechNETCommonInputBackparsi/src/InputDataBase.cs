/*
 * Base for input data with a monotonic timestamp, a native timestamp and an injected flag, set
 * once by the constructor and changeable only by subclasses.
 */
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Input
{
    public abstract class InputDataBase
    {
        public MonotonicTimestamp Timestamp { get; protected set; }
        public long TimestampNative { get; protected set; }
        public bool IsInjected { get; protected set; }

        protected InputDataBase(MonotonicTimestamp timeStamp, long timestampNative, bool isInjected)
        {
            Timestamp = timeStamp;
            TimestampNative = timestampNative;
            IsInjected = isInjected;
        }
    }
}
