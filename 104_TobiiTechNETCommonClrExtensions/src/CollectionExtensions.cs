using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.ClrExtensions {
    /// <summary>
    ///     Extension methods on collections that the callers use with this namespace.
    /// </summary>
    public static class CollectionExtensions {
        /// <summary>
        ///     Runs the action on each element in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> self, Action<T> action) {
            foreach (var item in self) {
                action(item);
            }
        }

        /// <summary>
        ///     Removes the key; false when it was not there.
        /// </summary>
        public static bool Remove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> self, TKey key) {
            return self.TryRemove(key, out _);
        }

        /// <summary>
        ///     Index of the first element that matches; -1 when none does.
        /// </summary>
        public static int IndexOfFirst<T>(this IEnumerable<T> self, Func<T, bool> predicate) {
            var index = 0;
            foreach (var item in self) {
                if (predicate(item)) {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        ///     The first element (that matches), or the fallback when there is none.
        /// </summary>
        public static T FirstOrFallback<T>(this IEnumerable<T> self, T fallback) where T : class {
            foreach (var item in self) {
                return item;
            }
            return fallback;
        }

        public static T FirstOrFallback<T>(this IEnumerable<T> self, Func<T, bool> predicate, T fallback) where T : class {
            foreach (var item in self) {
                if (predicate(item)) {
                    return item;
                }
            }
            return fallback;
        }
    }
}
