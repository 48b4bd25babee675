/*
 * Returns the milliseconds elapsed since a previous GetTimestampMs reading; 1500 now and 1200
 * before gives 300.
 */
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class TimestamperExtensions
    {
        public static double DeltaTime(this ITimestamper timestamper, double previous)
        {
            return timestamper.GetTimestampMs() - previous;
        }
    }
}
