/*
 * Internal observable that also lets its owner push a value out to subscribers.
 */
using System;

namespace Tobii.Interaction
{
    internal interface ISourceObservable<TData> : IObservable<TData>
    {
        void NotifyObservers(TData data);
    }
}
