/*
 * Statistics helpers over sequences: picking a median by sort order and measuring what fraction of
 * elements satisfy a predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Briteza.Shared.Common.Utilities.Extensions
{
    public static class EnumerableExtensions
    {
        public static T Median<T>(this IEnumerable<T> elements) where T : IComparable
        {
            return elements.Median((x, y) => x.CompareTo(y));
        }

        public static T Median<T>(this IEnumerable<T> elements, Comparison<T> comparer)
        {
            var sorted = (elements as T[]) ?? elements.ToArray();
            if (!sorted.Any())
            {
                throw new ArgumentException("At least one element needed for median calculation.", nameof(elements));
            }

            var list = new List<T>(sorted);
            list.Sort(comparer);

            // The copy is sorted, never the caller's array. Index Count / 2 picks the upper middle
            // for even counts, so [1, 2, 3, 4] gives 3.
            return list[list.Count / 2];
        }

        public static double FractionWhere<T>(this IEnumerable<T> elements, Predicate<T> predicate)
        {
            var sorted = (elements as T[]) ?? elements.ToArray();
            // An empty sequence gives 0.0 / 0.0, which is NaN rather than an exception.
            return (double)sorted.Count(x => predicate(x)) / (double)sorted.Length;
        }
    }
}
