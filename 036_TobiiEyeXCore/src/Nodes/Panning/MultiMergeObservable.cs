/*
 * Merges keyed input observables into one stream of (key, value) tuples, which a single subject
 * fans out to every subscriber. Each input is subscribed as it is added, and its subscription is
 * stored under its key. When an input ends or is unsubscribed, its Finally callback drops the key
 * under the shared lock. With completion propagation on, that callback also completes the output
 * once no keys remain. After Dispose, adding returns false or null and Subscribe returns an empty
 * disposable.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Tobii.EyeX.Core.Nodes.Panning
{
    /// <summary>
    /// Merges multiple observables into a single one. Basically a combination of Observable.Merge and Dictionary<TKey,TObservable> and a bit of Subject<TValue>.
    /// </summary>
    public class MultiMergeObservable<T> : IObservable<Tuple<string, T>>, IDisposable
    {
        private readonly bool _propagateCompletion;
        private bool _disposed;
        private Subject<Tuple<string, T>> _outputSubject = new Subject<Tuple<string, T>>();
        private ConcurrentDictionary<string, Tuple<IObservable<T>, IDisposable>> _keys = new ConcurrentDictionary<string, Tuple<IObservable<T>, IDisposable>>();
        /// <summary>
        /// Serialises key checks and inserts against the removal done in Finally.
        /// </summary>
        private readonly object _lock = new object();

        /// <param name="propagateCompletion">Whether the output observable completes when all input observables have finished</param>
        public MultiMergeObservable(bool propagateCompletion)
        {
            _propagateCompletion = propagateCompletion;
        }

        public bool TryAdd(string key, IObservable<T> observable)
        {
            if (_disposed)
            {
                return false;
            }

            lock (_lock)
            {
                // A duplicate key is refused before InternalAdd runs, so its observable is never
                // subscribed.
                if (_keys.ContainsKey(key))
                {
                    return false;
                }

                var disposable = InternalAdd(key, observable);

                if (!_keys.TryAdd(key, Tuple.Create(observable, disposable)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The factory runs and its observable is subscribed only when the key is absent; otherwise
        /// the stored observable is returned.
        /// </summary>
        public IObservable<T> GetOrAdd(string key, Func<IObservable<T>> createObservable)
        {
            if (_disposed)
            {
                return null;
            }

            lock (_lock)
            {
                var result = _keys.GetOrAdd(key, _ =>
                {
                    var observable = createObservable();
                    var disposable = InternalAdd(key, observable);
                    return Tuple.Create(observable, disposable);
                });

                return result.Item1;
            }
        }

        private IDisposable InternalAdd(string key, IObservable<T> observable)
        {
            return observable
                .Finally(() =>
                {
                    lock (_lock)
                    {
                        Tuple<IObservable<T>, IDisposable> _;
                        _keys.TryRemove(key, out _);

                        // E.g. with two inputs, the first ending leaves one key and the output
                        // stays open; the second ending leaves none and completes it.
                        if (_propagateCompletion && _keys.IsEmpty)
                        {
                            _outputSubject.OnCompleted();
                        }
                    }
                })
                .Subscribe(
                   next => { _outputSubject.OnNext(Tuple.Create(key, next)); },
                   error => { _outputSubject.OnError(error); }
                );
        }

        public IDisposable Subscribe(IObserver<Tuple<string, T>> observer)
        {
            if (_disposed)
            {
                return Disposable.Empty;
            }
            return _outputSubject.Subscribe(observer);
        }

        public void UnsubscribeAll()
        {
            // The snapshot fixes the set being disposed while each dispose runs Finally and
            // removes its own entry.
            foreach (var key in _keys.Select(kvp => kvp.Value.Item2).ToList())
            {
                key.Dispose();
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            // Inputs are detached before the subject and keys go, so no later item reaches them.
            UnsubscribeAll();
            _outputSubject = null;
            _keys = null;
        }
    }
}
