/*
 * General sequence helpers: emptiness tests, ForEach variants, joining to a string, grouping, set
 * and median building, and fixed-size windows with pairwise differences. The ForEach variants
 * return quietly on a null source. Partition, ToSet, DistinctBy and the windowing methods
 * enumerate directly and throw on null. DistinctBy, Buffer and Pairs are iterators, so they run
 * only as the result is enumerated. Diff and NegativeDiff chain Select, then Pairwise, then Pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.Configuration.Common.Extensions
{
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Reads the first generic argument of the runtime type. A List&lt;int&gt; gives int, a
        /// Dictionary&lt;string,int&gt; gives string, and a non-generic type such as int[] gives
        /// object.
        /// </summary>
        public static Type GetValueType(this IEnumerable self)
        {
            var type = self.GetType();
            return type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
        }

        public static bool IsEmpty(this IEnumerable self)
        {
            // The non-generic IEnumerator is not IDisposable itself, so the finally block disposes
            // it only when the runtime enumerator supports it. Only the first MoveNext is ever
            // called.
            var enumerator = self.GetEnumerator();
            try
            {
                return !enumerator.MoveNext();
            }
            finally
            {
                (enumerator as IDisposable)?.Dispose();
            }
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
            {
                return true;
            }

            return !enumerable.Any();
        }

        public static void ForEach(this IEnumerable self, Action<object> action)
        {
            if (self == null)
            {
                return;
            }

            foreach (var item in self)
            {
                action(item);
            }
        }

        public static string ToStringSeparatedBy(this IEnumerable values, string separator)
        {
            if (values == null)
            {
                return null;
            }

            // This check comes first because Aggregate without a seed throws on an empty sequence.
            if (values.IsEmpty())
            {
                return string.Empty;
            }

            // Joins each element's ToString left to right, so [1, 2, 3] with ", " gives "1, 2, 3".
            // A null element throws on its ToString call.
            return values.Cast<object>().Select(v => v.ToString()).Aggregate((r, c) => $"{r}{separator}{c}");
        }

        public static IEnumerable<TSource> DistinctBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            // Keeps the first element for each key in source order. HashSet.Add returns false for
            // a key already seen, so later duplicates are dropped as enumeration proceeds.
            var seenKeys = new HashSet<TKey>();
            foreach (var element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        public static void ForEach<TValue>(this IEnumerable<TValue> self, Action<TValue> action)
        {
            if (self == null)
            {
                return;
            }

            foreach (var item in self)
            {
                action(item);
            }
        }

        public static void ForEach<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> self, Action<TKey, TValue> action)
        {
            if (self == null)
            {
                return;
            }

            foreach (var item in self)
            {
                action(item.Key, item.Value);
            }
        }

        public static void ForEach<TValue>(this IEnumerable self, Action<object> action)
        {
            if (self == null)
            {
                return;
            }

            foreach (var item in self)
            {
                action(item);
            }
        }

        // ReSharper disable once UnusedTypeParameter
        public static bool ForEach<TValue>(this IEnumerable self, Predicate<object> action)
        {
            // Stops at the first item for which action returns false and reports false. A null
            // source, or true for every item, gives true.
            if (self != null)
                foreach (var item in self)
                {
                    if (!action(item))
                    {
                        return false;
                    }
                }

            return true;
        }

        public static void ForEach<TValue>(this IEnumerable<TValue> self, Action<TValue, int> action)
        {
            if (self == null)
            {
                return;
            }

            // The index passed to action counts from 0 in enumeration order.
            int i = 0;
            foreach (var item in self)
            {
                action(item, i++);
            }
        }

        public static bool ForEach<TValue>(this IEnumerable<TValue> self, Func<TValue, int, bool> action)
        {
            int i = 0;
            if (self != null)
                foreach (var item in self)
                {
                    if (!action(item, i++))
                    {
                        return false;
                    }
                }

            return true;
        }

        /// <summary>
        /// Duplicates collapse under TValue's default equality comparer. A null source throws when
        /// enumerated.
        /// </summary>
        public static HashSet<TValue> ToSet<TValue>(this IEnumerable<TValue> self)
        {
            var set = new HashSet<TValue>();
            foreach (var item in self)
            {
                set.Add(item);
            }

            return set;
        }

        public static void ForEach<TValue>(this IEnumerable self, Action<object, int> action)
        {
            if (self == null)
            {
                return;
            }

            int i = 0;
            foreach (var item in self)
            {
                action(item, i++);
            }
        }

        // ReSharper disable once UnusedTypeParameter
        public static bool ForEach<TValue>(this IEnumerable self, Func<object, int, bool> action)
        {
            int i = 0;
            if (self != null)
                foreach (var item in self)
                {
                    if (!action(item, i++))
                    {
                        return false;
                    }
                }

            return true;
        }

        public static Dictionary<TKey, List<TValue>> Partition<TKey, TValue>(this IEnumerable<TValue> self, Func<TValue, TKey> indexer)
        {
            // A key's list is created the first time the key is seen, and items keep source order
            // within it, so [1,2,3,4] keyed by x % 2 gives {1: [1,3], 0: [2,4]}.
            var map = new Dictionary<TKey, List<TValue>>();
            foreach (var item in self)
            {
                var key = indexer(item);

                List<TValue> partition;
                if (!map.TryGetValue(key, out partition))
                {
                    partition = new List<TValue>();
                    map.Add(key, partition);
                }

                partition.Add(item);
            }

            return map;
        }

        public static bool TryConsumeValue<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key, out TValue value)
        {
            // The entry is removed only on a hit. A miss leaves the dictionary untouched, with
            // value as TryGetValue set it.
            if (!self.TryGetValue(key, out value))
            {
                return false;
            }

            self.Remove(key);
            return true;
        }

        /// <summary>
        /// Because of the class constraint, the fallback also replaces a null element found first,
        /// not only an empty sequence. The same holds for the other three overloads.
        /// </summary>
        public static T FirstOrFallback<T>(this IEnumerable<T> enumerable, T fallback) where T : class
            => enumerable.FirstOrDefault() ?? fallback;

        public static T FirstOrFallback<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate, T fallback) where T : class
            => enumerable.FirstOrDefault(predicate) ?? fallback;

        public static T LastOrFallback<T>(this IEnumerable<T> enumerable, T fallback) where T : class
            => enumerable.LastOrDefault() ?? fallback;

        public static T LastOrFallback<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate, T fallback) where T : class
            => enumerable.LastOrDefault(predicate) ?? fallback;

        public static bool None<TSource>(this IEnumerable<TSource> source)
            => !source.Any();

        public static bool None<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
            => !source.Any(predicate);

        public static double Median(this IEnumerable<double> source)
        {
            var list = source.ToList();
            int count = list.Count();

            if (count != 0)
            {
                // Sorts and takes the middle. For {4,1,3,2}, middleIndex is (4-1)/2 = 1, and the
                // even count averages sorted items 2 and 3 into 2.5. Five items use index 2 alone.
                int middleIndex = (count - 1) / 2;

                var orderedData = list.OrderBy(n => n);
                var median = orderedData.ElementAt(middleIndex);
                if (count % 2 == 0)
                    median = (median + orderedData.ElementAt(middleIndex + 1)) / 2f;
                return median;
            }
            else
            {
                throw new InvalidOperationException("Sequence contains no elements");
            }
        }

        /// <summary>
        /// Creates a List from the given IEnumerable, using the input (if it is already a list) instead of a copy.
        /// Useful when it's known that the user doesn't intend to modify the collection later.
        /// </summary>
        public static List<T> ToListNoCopy<T>(this IEnumerable<T> source) =>
            source is List<T> list ? list : source.ToList();

        /// <summary>
        ///     Returns an IEnumerable of count elements at a time.
        ///     Trailing elements that do not fill a whole chunk are not returned.
        /// </summary>
        public static IEnumerable<T[]> Buffer<T>(this IEnumerable<T> source, int count)
        {
            return source.Buffer(count, count);
        }

        /// <summary>
        ///     Returns an IEnumerable of exactly count elements at a time, each step
        ///     elements ahead. If step is larger than count, elements are skipped.
        ///     Trailing elements that do not fill a whole chunk are not returned.
        /// </summary>
        public static IEnumerable<T[]> Buffer<T>(
            this IEnumerable<T> source, int count, int step)
        {
            // Several overlapping buffers fill at once, offset by step, and jump sets where a
            // buffer restarts after it fills. With count 3 and step 2: m = 1, jump = 2, numParts =
            // 2 and starts = {0, 2}, so items 0..6 yield [0,1,2], [2,3,4], [4,5,6]. With count 2
            // and step 3, a single buffer skips item 2. A step of 0 throws DivideByZeroException
            // on first enumeration.
            var m = (count % step);
            var jump = 1 + ((m != 0) ? (step - m) : 0);
            var numParts = (count / step) + ((m == 0) ? 0 : 1);
            var parts = new List<T[]>(numParts);
            for (int i = 0; i < numParts; ++i)
                parts.Add(new T[count]);
            var counters = Enumerable.Repeat(0, numParts).ToArray();
            var starts = Enumerable.Range(0, numParts).Select(value => value * step).ToArray();
            int n;
            
            n = 0;
            foreach (var item in source)
            {
                for (int i = 0; i < numParts; ++i)
                    {
                    if (n >= starts[i])
                        {
                        parts[i][counters[i]] = item;
                        ++counters[i];
                        if (counters[i] == count)
                            {
                            // The filled array is yielded and then replaced, so callers may keep
                            // every yielded array without later items overwriting it.
                            yield return parts[i];
                            parts[i] = new T[count];
                            counters[i] = 0;
                            starts[i] = n + jump;
                            }
                        }
                    }
                ++n;
                }
        }

        /// <summary>
        ///     Returns an IEnumerable of two item arrays containing consecutive
        ///     pairs from the source IEnumerable.
        /// </summary>
        public static IEnumerable<T[]> Pairs<T>(this IEnumerable<T> source)
        {
            // Holds the previous item. [a,b,c] yields [a,b] and then [b,c], and a source of fewer
            // than two items yields nothing.
            T prev = default(T);
            bool first = true;
            foreach (var item in source)
            {
                if (first)
                {
                    prev = item;
                    first = false;
                }
                else
                {
                    yield return new T[] { prev, item };
                    prev = item;
                }
            }
        }

        /// <summary>
        ///     Applies binary operator to all consecutive pairs of items.
        /// </summary>
        /// <param name="source">Source IEnumerable</param>
        /// <param name="pairwiseOp">Operator to apply to each pair</param>
        public static IEnumerable<TOutput> Pairwise<TSource, TOutput>(
            this IEnumerable<TSource> source,
            Func<TSource, TSource, TOutput> pairwiseOp)
        {
            return source
                .Pairs()
                .Select(pair => pairwiseOp(pair[0], pair[1]));
        }

        /// <summary>
        ///     Calculates successive differences
        /// </summary>
        /// <param name="source">Source IEnumerable</param>
        /// <param name="selector">Function to extract the value to diff on</param>
        public static IEnumerable<double> Diff<TSource>(
            this IEnumerable<TSource> source,
            Func<TSource, double> selector)
        {
            return source
                .Select(selector)
                .Pairwise((a, b) => (b - a));
        }

        /// <summary>
        ///     Calculates successive negative differences
        /// </summary>
        /// <param name="source">Source IEnumerable</param>
        /// <param name="selector">Function to extract the value to diff on</param>
        public static IEnumerable<double> NegativeDiff<TSource>(
            this IEnumerable<TSource> source,
            Func<TSource, double> selector)
        {
            return source
                .Select(selector)
                .Pairwise((a, b) => (a - b));
        }
    }
}
