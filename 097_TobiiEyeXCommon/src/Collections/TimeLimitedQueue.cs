using System.Linq;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Common.Collections
{
    public static class TimeLimitedQueue
    {
        /// <summary>
        /// Appends the new item and keeps only the items no older than the new item's timestamp
        /// minus the time limit (same unit as the timestamps).
        /// </summary>
        public static T[] Update<T>(T[] queue, T newItem, double timeLimit) where T : ITimestampedData
        {
            var oldestKept = newItem.Timestamp - timeLimit;
            return queue.Where(item => item.Timestamp >= oldestKept).Concat(new[] { newItem }).ToArray();
        }
    }
}
