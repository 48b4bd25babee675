/*
 * Pairs an event name and WPF routed event with a handler that, when called, queues the user's
 * callback through the interactor's InvokeOnElementAsync; the generic form casts the argument to
 * TArgs first.
 */
namespace Tobii.Interaction.Wpf {
	using Framework;

	using Model;

	using System;
	using System.Windows;
	using System.Windows.Input;

	class BehaviorEventSubscription {
		public BehaviorEventSubscription(WpfInteractor interactor, string eventName, RoutedEvent routedEvent, Action<object> handler = null) {
			EventName = eventName;
			RoutedEvent = routedEvent;
			// A null handler becomes a no-op, so Handler is never null.
			handler = handler ?? (b => { });
			Handler = args =>
				interactor.InvokeOnElementAsync(
					() =>
						handler(args));
		}

		public string EventName { get; private set; }

		public RoutedEvent RoutedEvent { get; private set; }

		public Action<object> Handler { get; private set; }

		public object Key { get; set; }
	}

	class BehaviorEventSubscription<TArgs> : BehaviorEventSubscription {
		public BehaviorEventSubscription(WpfInteractor interactor, string eventName, RoutedEvent routedEvent, Action<TArgs> handler = null) : base(interactor, eventName, routedEvent, MakeHandler(handler)) { }

		static Action<object> MakeHandler(Action<TArgs> handler) {
			if (handler == null) {
				return _ => { };
			}

			// An args value of another type makes this cast throw.
			return args => handler((TArgs)args);
		}
	}
}
