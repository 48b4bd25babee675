/*
 * Nests a timestamped vector inside a second timestamp: the outer Timestamp is the engine time and
 * the inner one is the data time.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Foundation
{
    public class TimestampedVector2Package : TimestampedData<TimestampedVector2>
    {
        /// <summary>
        /// Both timestamps are negative infinity, so any finite timestamp compares as later.
        /// </summary>
        public static readonly TimestampedVector2Package Default =
            new TimestampedVector2Package(Vector2.Zero, double.NegativeInfinity, double.NegativeInfinity);

        public TimestampedVector2Package()
        {
        }

        public TimestampedVector2Package(Vector2 vector, double engineTimestamp, double dataTimestamp)
        {
            Timestamp = engineTimestamp;
            Data = new TimestampedVector2(vector, dataTimestamp);
        }
    }
}
