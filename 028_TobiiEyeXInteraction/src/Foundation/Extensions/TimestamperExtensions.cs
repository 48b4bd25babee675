using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Foundation.Extensions
{
    public static class TimestamperExtensions
    {
        /// <summary>
        /// Returns the difference between now and your previous TimestamperMillis value.
        /// </summary>
        /// <param name="previous">Milliseconds</param>
        public static double  DeltaTime(this ITimestamper timestamper, double previous)
        {
            return timestamper.GetTimestampMs() - previous;
        }
    }

}
