/*
 * Adds try-style lookups to the non-generic IDictionary and a bool-returning Remove to
 * ConcurrentDictionary; the typed lookup reuses the untyped one.
 */
namespace Tobii.Interaction {
	using System.Collections;
	using System.Collections.Concurrent;
	using System.Collections.Generic;

	internal static class DictionaryExtensions {
		public static bool TryGetValue(this IDictionary self, object key, out object value) {
			if (!self.Contains(key)) {
				value = null;
				return false;
			}
			value = self[key];
			return true;
		}

		public static bool TryGetValue<TValue>(this IDictionary self, object key, out TValue value) {
			// A stored null fails the is-check, so a key that exists but holds null still returns
			// false.
			if (!self.TryGetValue(key, out var temp) || !(temp is TValue)) {
				value = default(TValue);
				return false;
			}
			value = (TValue)temp;
			return true;
		}

		public static bool Remove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> self, TKey key) {
			return self.TryRemove(key, out _);
		}
	}
}
