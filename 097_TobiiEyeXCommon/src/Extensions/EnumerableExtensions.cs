using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Common.Extensions
{
    public static class EnumerableExtensions
    {
        public static bool IsEmpty<T>(this IEnumerable<T> self)
        {
            return !self.Any();
        }

        public static HashSet<T> ToSet<T>(this IEnumerable<T> self)
        {
            return new HashSet<T>(self);
        }

        /// <summary>
        /// Groups the items by key, keeping their order within each group.
        /// </summary>
        public static Dictionary<TKey, List<T>> Partition<T, TKey>(this IEnumerable<T> self, Func<T, TKey> keySelector)
        {
            var partitions = new Dictionary<TKey, List<T>>();
            foreach (var item in self)
            {
                var key = keySelector(item);
                if (!partitions.TryGetValue(key, out var partition))
                {
                    partition = new List<T>();
                    partitions.Add(key, partition);
                }

                partition.Add(item);
            }

            return partitions;
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key)
        {
            return self.TryGetValue(key, out var value) ? value : default(TValue);
        }

        /// <summary>
        /// The number of bytes before the first zero byte (the whole array when there is none).
        /// </summary>
        public static int GetZeroTerminatedLength(this byte[] self)
        {
            var index = Array.IndexOf(self, (byte)0);
            return index < 0 ? self.Length : index;
        }
    }
}
