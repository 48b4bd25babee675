/*
 * Publishes typed in-process events and exposes an observable for each event type.
 */
using System;

namespace Tobii.EyeX.Interaction.Foundation.InternalEvents
{
    public interface IEventPublisher
    {
        void Publish<TEvent>(TEvent sampleEvent);
        IObservable<TEvent> ObservableFor<TEvent>();
    }
}
