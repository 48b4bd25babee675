/*
 * Eye info data tagged with a timestamp, plus two shared empty instances whose eyes are zero
 * vectors and whose configurations are None.
 */
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    class TimestampedEyeInfoData : ITimestampedData<EyeInfoData>
    {
        public TimestampedEyeInfoData(double timestamp, EyeInfoData data)
        {
            Timestamp = timestamp;
            Data = data;
        }

        public double Timestamp { get; private set; }

        public EyeInfoData Data { get; private set; }

        /// <summary>
        /// Shared instance with a zero timestamp.
        /// </summary>
        public static readonly TimestampedEyeInfoData EmptyWithZeroTimestamp =
                new TimestampedEyeInfoData(0, new EyeInfoData(
                    new EyeInfo(Vector2.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero),
                    new EyeInfo(Vector2.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero),
                    EyeConfiguration.None, EyeConfiguration.None, EyeConfiguration.None, 0));

        /// <summary>
        /// Negative infinity sorts before every real timestamp, so checks such as Timestamp &gt; x
        /// reject it; StatisticsNode uses it to seed its eye data subject.
        /// </summary>
        public static readonly TimestampedEyeInfoData EmptyWithNegativeInfinityTimestamp =
                new TimestampedEyeInfoData(double.NegativeInfinity, new EyeInfoData(
                    new EyeInfo(Vector2.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero),
                    new EyeInfo(Vector2.Zero, Vector3.Zero, Vector3.Zero, Vector3.Zero),
                    EyeConfiguration.None, EyeConfiguration.None, EyeConfiguration.None, double.NegativeInfinity));
    }
}
