/*
 * Disposable watcher of one engine state value. It exposes the current value and signals changes
 * through an event or a registered callback.
 */
using System;

namespace Tobii.Interaction
{
    public interface IEngineStateObserver<T> : IDisposable
    {
        event EventHandler<EngineStateValue<T>> Changed;
        EngineStateValue<T> CurrentValue { get; }

        void WhenChanged(Action<EngineStateValue<T>> callback);
    }
}
