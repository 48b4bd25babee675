/*
 * Routes events by their static type through one Rx `Subject` per type, kept in a concurrent
 * dictionary. `ObservableFor` creates the subject on first request. `Publish` delivers only if a
 * subject already exists, so events published before anyone asks for that type are dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Tobii.EyeX.Interaction.Foundation.InternalEvents
{
    public class EventPublisher : IEventPublisher
    {
        private readonly ConcurrentDictionary<Type, object> _subjects;

        public EventPublisher()
        {
            _subjects = new ConcurrentDictionary<Type, object>();
        }

        public void Publish<TEvent>(TEvent sampleEvent)
        {
            // The key is the generic `TEvent`, not the runtime type. A derived event published as
            // its base type reaches only observers of the base type.
            if (_subjects.TryGetValue(typeof(TEvent), out var subject))
            {
                ((ISubject<TEvent>)subject).OnNext(sampleEvent);
            }
        }

        public IObservable<TEvent> ObservableFor<TEvent>()
        {
            // `AsObservable` hides the subject, so subscribers cannot push events into it
            // themselves.
            return ((ISubject<TEvent>)_subjects.GetOrAdd(typeof(TEvent), _ => new Subject<TEvent>())).AsObservable();
        }
    }
}
