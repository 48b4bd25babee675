/*
 * Flattens a package into one timestamped vector, keeping either the engine timestamp or the data
 * timestamp. For vector (1,2) with engine 10 and data 7, ToEngineTimestampedData gives 10 and
 * ToOriginTimestampedData gives 7.
 */
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Foundation
{
    public static class TimestampedVector2PackageExtensions
    {
        public static TimestampedVector2 ToEngineTimestampedData(this TimestampedVector2Package package)
        {
            return new TimestampedVector2(package.Data.Data, package.Timestamp);
        }

        public static TimestampedVector2 ToOriginTimestampedData(this TimestampedVector2Package package)
        {
            return new TimestampedVector2(package.Data.Data, package.Data.Timestamp);
        }
    }
}
