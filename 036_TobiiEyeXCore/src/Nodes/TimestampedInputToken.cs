/*
 * Input token string paired with its timestamp; values are set only at construction.
 */
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Core.Nodes
{
    class TimestampedInputToken : ITimestampedData<string>
    {
        public TimestampedInputToken(double timestamp, string data)
        {
            Timestamp = timestamp;
            Data = data;
        }

        public double Timestamp { get; private set; }

        public string Data { get; private set; }
    }
}
