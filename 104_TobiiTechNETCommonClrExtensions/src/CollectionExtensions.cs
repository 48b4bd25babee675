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
        ///     The value under the key; a missing one is created by the factory and added first.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key, Func<TValue> createValue) {
            if (!self.TryGetValue(key, out var value)) {
                value = createValue();
                self.Add(key, value);
            }
            return value;
        }

        /// <summary>
        ///     Reads and removes the entry in one call; false, leaving the dictionary as it was, when
        ///     the key is not there.
        /// </summary>
        public static bool TryConsumeValue<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key, out TValue value) {
            if (!self.TryGetValue(key, out value)) {
                return false;
            }
            self.Remove(key);
            return true;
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
