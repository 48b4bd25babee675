/*
 * Keeps a set of action-backed observers against one observable. Each is stored with its current
 * subscription, or null, so all of them can be unsubscribed and later resubscribed without losing
 * the actions. Entries carry an optional removal key, are found by that key, and are dropped
 * together with their subscription. The owner's enable and disable map to SubscribeAllActions and
 * ClearAllActionSubscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.Interaction
{
    internal class ObserverCollection<TData>
    {
        private readonly IObservable<TData> _observable;
        private readonly Dictionary<ActionObserver, IDisposable> _actionSubscriptions = new Dictionary<ActionObserver, IDisposable>();

        public ObserverCollection(IObservable<TData> observable)
        {
            _observable = observable;
        }

        public void AddActionObserver(Action<TData> action, bool subscribe, object key = null)
        {
            // With no key, the action itself is the key. ActionObserver does not override
            // equality, so the dictionary compares entries by reference, and adding the same key
            // twice yields two separate entries.
            var actionObserver = new ActionObserver(key ?? action, action);

            IDisposable subscription = null;
            if (subscribe)
            {
                subscription = _observable.Subscribe(actionObserver);
            }

            _actionSubscriptions.Add(actionObserver, subscription);
        }

        public void RemoveActionObserver(object key)
        {
            // Linear search by key. When several entries share a key, only the first one found is
            // removed.
            var observer = _actionSubscriptions.Select(kvp => kvp.Key).FirstOrDefault(obs => obs.KeyEquals(key));
            if (observer == null)
            {
                return;
            }
            ClearSubscription(observer);
            _actionSubscriptions.Remove(observer);
        }

        public void SubscribeAllActions()
        {
            // Keys are copied first, because assigning dictionary values while enumerating Keys
            // would invalidate the enumerator.
            foreach (var subscription in _actionSubscriptions.Keys.ToArray())
            {
                _actionSubscriptions[subscription] = _observable.Subscribe(subscription);
            }
        }

        public void ClearAllActionSubscriptions()
        {
            // Entries stay in the dictionary with a null value, ready for SubscribeAllActions. The
            // copied key array is needed because ClearSubscription writes to the dictionary inside
            // the loop.
            foreach (var key in _actionSubscriptions.Keys.ToArray())
            {
                ClearSubscription(key);
            }
        }

        private void ClearSubscription(ActionObserver observer)
        {
            // Null marks an entry that is stored but not subscribed, so clearing it again does
            // nothing.
            if (_actionSubscriptions[observer] == null)
            {
                return;
            }

            _actionSubscriptions[observer].Dispose();
            _actionSubscriptions[observer] = null;
        }

        private class ActionObserver : IObserver<TData>
        {
            private Action<TData> _action;
            private object _id;
          
            public ActionObserver(object key, Action<TData> action)
            {
                _id = key;
                _action = action;
            }

            public void OnNext(TData value)
            {
                _action(value);
            }

            public void OnError(Exception error)
            {
                // After OnError or OnCompleted, the observer releases both its action and its key.
                Clear();
            }

            public void OnCompleted()
            {
                Clear();
            }

            public bool KeyEquals(object key)
            {
                return _id.Equals(key);
            }

            private void Clear()
            {
                _action = null;
                _id = null;
            }
        }
    }
}
