using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Threading;

namespace Tobii.EyeX.Framework.States.Helpers
{
    /// <summary>
    /// Helper class to simplify notification of a certain property path that also unwraps the value.
    /// Also helps getting rid of boilerplate code for IStateObserver.
    /// Consider using <see cref="IObservable{T}"/> or <see cref="SimpleStateChangedExtensions"/>.
    /// </summary>
    /// <typeparam name="T">The value wrapped at the path.</typeparam>
    public class SimpleStateChangedNotifier<T> : IDisposable
    {
        /// <summary>
        /// Listens on a messenger and calls the action only when the bag holds a value of type T at
        /// the watched path.
        /// </summary>
        private readonly IStateMessenger _stateMessenger;
        private readonly PropertyPath _pathToObserve;
        protected Action<T> Action;
        private bool _disposed;

        public SimpleStateChangedNotifier(IStateMessenger stateMessenger, PropertyPath pathToObserve, Action<T> action)
        {
            _stateMessenger = stateMessenger;
            _pathToObserve = pathToObserve;
            Action = action;

            stateMessenger.ObservedStateChanged += OnObservedStateChanged;
        }

        private void OnObservedStateChanged(object sender, StateChangedEventArgs args)
        {
            UnwrapAndCallAction(args);
        }

        private void UnwrapAndCallAction(StateChangedEventArgs args)
        {
            T value;
            if (args.StateBag.TryGetValue(out value, _pathToObserve))
            {
                Action(value);
            }
        }


        /// <summary>
        /// Repeat calls do nothing, so the handler is removed only once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _stateMessenger.ObservedStateChanged -= OnObservedStateChanged;
        }
    }

    /// <summary>
    /// Helper class to simplify IObservable notification of a certain property path that also unwraps the value.
    /// </summary>
    /// <typeparam name="T">The value wrapped at the path.</typeparam>
    public partial class SimpleStateChangedObservable<T> : SimpleStateChangedNotifier<T>, IObservable<T>
    {
        private readonly Subject<T> _stateObservable;
        private int _subscriberCount;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            // Disposing the last remaining subscription also disposes this notifier, which detaches it
            // from the messenger.
            var subscription = _stateObservable.Subscribe(observer);
            Interlocked.Increment(ref _subscriberCount);
            return new CompositeDisposable(subscription, Disposable.Create(() =>
            {
                if (Interlocked.Decrement(ref _subscriberCount) == 0)
                {
                    Dispose();
                }
            }));
        }
    }

    public static class SimpleStateChangedExtensions
    {
        public static SimpleStateChangedNotifier<T> CreateSimpleNotifier<T>(this IStateMessenger stateMessenger, PropertyPath pathToObserve, Action<T> action)
        {
            return new SimpleStateChangedNotifier<T>(stateMessenger, pathToObserve, action);
        }

        /// <summary>
        /// Adds the path to the notifier unless an existing path already encloses it, so the bag
        /// always reaches the new notifier.
        /// </summary>
        public static SimpleStateChangedNotifier<T> CreateSimpleNotifier<T>(this StateChangedNotifier stateChangedNotifier, PropertyPath pathToObserve, Action<T> action)
        {
            // Make sure the state is notified.
            if (!stateChangedNotifier.ObservesPaths.Any(path => path.RepresentsSupersetOf(pathToObserve)))
            {
                stateChangedNotifier.AddPath(pathToObserve);
            }
            return new SimpleStateChangedNotifier<T>(stateChangedNotifier, pathToObserve, action);
        }

        public static SimpleStateChangedObservable<T> CreateSimpleObservable<T>(this IStateMessenger stateMessenger, PropertyPath pathToObserve)
        {
            return new SimpleStateChangedObservable<T>(stateMessenger, pathToObserve);
        }

        public static SimpleStateChangedObservable<T> CreateSimpleObservable<T>(this StateChangedNotifier stateChangedNotifier, PropertyPath pathToObserve)
        {
            // Make sure the state is notified.
            if (!stateChangedNotifier.ObservesPaths.Any(path => path.RepresentsSupersetOf(pathToObserve)))
            {
                stateChangedNotifier.AddPath(pathToObserve);
            }
            return new SimpleStateChangedObservable<T>(stateChangedNotifier, pathToObserve);
        }

        /// <summary>
        /// Each call creates its own StateChangedNotifier. It registers with the manager when the
        /// typed notifier attaches its handler.
        /// </summary>
        public static SimpleStateChangedNotifier<T> CreateSimpleStateChangedNotifier<T>(this IStateManager stateManager, PropertyPath pathToObserve, Action<T> action)
        {
            return new SimpleStateChangedNotifier<T>(new StateChangedNotifier(stateManager, new[] {pathToObserve}), pathToObserve, action);
        }

        public static SimpleStateChangedObservable<T> CreateSimpleStateChangedObservable<T>(this IStateManager stateManager, PropertyPath pathToObserve)
        {
            return new SimpleStateChangedObservable<T>(new StateChangedNotifier(stateManager, new[] {pathToObserve}), pathToObserve);
        }
    }
}
