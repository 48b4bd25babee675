/*
 * Callback-based message subscription, covariant in TMessage; Unsubscribe takes no callback.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Device
{
    public interface ISubscriber<out TMessage> 
    {
        void Subscribe(Action<TMessage> callback);
        void Unsubscribe();
    }
}
