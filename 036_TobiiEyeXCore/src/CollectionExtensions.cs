using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Core
{
    internal static class CollectionExtensions
    {
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seenKeys = new HashSet<TKey>();
            foreach (var item in source)
            {
                if (seenKeys.Add(keySelector(item)))
                {
                    yield return item;
                }
            }
        }

        public static T LastOrFallback<T>(this IEnumerable<T> source, T fallback)
        {
            var last = fallback;
            foreach (var item in source)
            {
                last = item;
            }

            return last;
        }

        /// <summary>
        /// Calls the action on the items of both sequences pairwise, as far as the shorter one goes.
        /// </summary>
        public static void Multiple<T1, T2>(this IEnumerable<T1> first, IEnumerable<T2> second, Action<T1, T2> action)
        {
            foreach (var pair in first.Zip(second, Tuple.Create))
            {
                action(pair.Item1, pair.Item2);
            }
        }

        public static TValue GetValueOrFallback<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue fallback)
        {
            return dictionary.TryGetValue(key, out var value) ? value : fallback;
        }
    }
}
