using System;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine
{
    public abstract class InputDataBase
    {
        /// <summary>
        /// A wall-clock UTC time, as InputHistory subtracts it from DateTime.UtcNow to get latency.
        /// </summary>
        public DateTime Timestamp { get; protected set; }
        public long TimestampNative { get; protected set; }
        public bool IsInjected { get; protected set; }

        protected InputDataBase(DateTime timeStamp, long timestampNative, bool isInjected)
        {
            Timestamp = timeStamp;
            TimestampNative = timestampNative;
            IsInjected = isInjected;
        }
    }
}
