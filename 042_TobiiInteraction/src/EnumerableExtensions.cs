/*
 * Fluent helpers that run a configuration action on one interactor or behavior, or on each item of
 * a sequence, and hand the same object or items back for chaining.
 */
namespace Tobii.Interaction {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	internal static class EnumerableExtensions {
		public static IEnumerable<T> Do<T>(this IEnumerable<T> items, Action<T> action) {
			// Materializing once makes the action run right away, and the returned array means a
			// lazy source is never enumerated a second time.
			var materializedItems = items as T[] ?? items.ToArray();
			foreach (var item in materializedItems) {
				action(item);
			}
			return materializedItems;
		}

		public static IEnumerable<T> ConfigureInteractor<T>(this IEnumerable<T> interactors, Action<T> action)
		where T : IInteractor {
			return interactors.Do(action);
		}

		public static IEnumerable<T> ConfigureBehavior<T>(this IEnumerable<T> behaviors, Action<T> action)
		where T : IBehavior {
			return behaviors.Do(action);
		}

		public static T ConfigureInteractor<T>(this T interactor, Action<T> action)
		where T : IInteractor {
			action(interactor);
			return interactor;
		}

		public static T ConfigureBehavior<T>(this T behavior, Action<T> action)
		where T : IBehavior {
			action(behavior);
			return behavior;
		}
	}
}
