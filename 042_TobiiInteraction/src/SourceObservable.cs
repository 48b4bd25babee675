/*
 * Push source that holds subscribers in a concurrent dictionary keyed by their Subscription token.
 * NotifyObservers pushes each value to every current subscriber, and disposing a token removes its
 * subscriber. A locked counter tracks the subscriber count and calls HasSubscribersChanged only
 * when it moves from 0 to 1 or from 1 to 0. This lets an owner switch its work on and off with
 * demand.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Tobii.Interaction.Framework;

namespace Tobii.Interaction
{
    internal class SourceObservable<TData>
        : ISourceObservable<TData>, IObservable<TData>, ISubscriberAwareObservable
    {
        private class Subscription : IDisposable
        {
            private readonly Action<Subscription> _unsubscribeAction;

            public Subscription(Action<Subscription> unsubscribeAction)
            {
                _unsubscribeAction = unsubscribeAction;
            }

            public void Dispose()
            {
                // Each token carries its own unsubscribe callback. Disposing a token a second time
                // finds nothing to remove, so the count drops only once.
                _unsubscribeAction(this);
            }
        }
        
        private readonly ConcurrentDictionary<Subscription, IObserver<TData>> _subscribers = new ConcurrentDictionary<Subscription, IObserver<TData>>();
        
        public Action HasSubscribersChanged { get; set; }

        public bool HasSubscribers
        {
            get { return _subscriberCount != 0; }
        }

        private int _subscriberCount;
        private readonly object _subscriberCountLock = new object();

        public IDisposable Subscribe(IObserver<TData> observer)
        {
            var subscription = new Subscription(Unsubscribe);

            // Every call makes a new token, so TryAdd cannot collide. The same observer subscribed
            // twice is held twice and notified twice.
            _subscribers.TryAdd(subscription, observer);
            IncreaseSubscriptionCount();

            return subscription;
        }

        public void NotifyObservers(TData data)
        {
            // Enumerating a ConcurrentDictionary does not throw when subscribers are added or
            // removed meanwhile. A subscriber changing at the same moment may or may not receive
            // the value.
            foreach (var subscriber in _subscribers.Select(subscriber => subscriber.Value))
            {
                subscriber.OnNext(data);
            }
        }

        private void Unsubscribe(Subscription subscription)
        {
            // Only a successful removal lowers the count, which keeps the counter equal to the
            // number of stored subscribers.
            if (_subscribers.TryRemove(subscription, out IObserver<TData> removedSubscriber))
            {
                DecreaseSubscriptionCount();
            }
        }

        private void IncreaseSubscriptionCount()
        {
            lock(_subscriberCountLock)
            {
                ++_subscriberCount;
                // Example: going from 0 to 1 fires the callback, while going from 1 to 2 returns
                // here.
                if (_subscriberCount != 1)
                {
                    return;
                }
                // The callback runs while the lock is held, so count changes on other threads wait
                // until it returns.
                HasSubscribersChanged?.Invoke();
            }
        }

        private void DecreaseSubscriptionCount()
        {
            lock (_subscriberCountLock)
            {
                --_subscriberCount;
                if (_subscriberCount != 0)
                {
                    return;
                }
                // Fires only when the last subscriber leaves, for example when the count goes from
                // 1 to 0.
                HasSubscribersChanged?.Invoke();
            }
        }
    }
}
