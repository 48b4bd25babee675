/*
 * Turns a notifier's ObservedStateValueChanged event into an IObservable<T>: each subscription
 * attaches a handler, and disposing the subscription detaches it.
 */
using System;
using System.Reactive.Linq;

namespace Tobii.EyeX.Framework.States.Helpers
{
    public static class IStateValueChangedNotifierExtensions
    {
        public static IObservable<T> GetObservable<T>(this IStateValueChangedNotifier<T> notifier)
        {
            return Observable.FromEvent<T>(
                action => notifier.ObservedStateValueChanged += action,
                action => notifier.ObservedStateValueChanged -= action);
        }
    }
}
