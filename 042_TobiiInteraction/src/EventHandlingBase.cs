using System.Collections.Generic;
using System;
using System.Globalization;
using System.Linq;

namespace Tobii.Interaction
{
    /// <summary>
    /// Base class for classes that handle events.
    /// </summary>
    public abstract class EventHandlingBase
    {
        /// <summary>
        /// Each event name has its own registry, mapping each handler key to its handler, so a key
        /// can only be registered once per event.
        /// </summary>
        private class EventHandlerRegistry: Dictionary<object, Action<object>>
        {
            public EventHandlerRegistry() { }
        }

        private readonly Dictionary<string, EventHandlerRegistry> _eventHandlerRegistries = new Dictionary<string, EventHandlerRegistry>();
        private readonly object _eventHandlerRegistriesLock = new object();

        /// <summary>
        /// Adds an event handler.
        /// <para>To be able to remove the handler you must use the <paramref name="key"/> that was used to add.</para>
        /// </summary>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="key">A key used to identify the handler. By passing the same key you will be able to remove the handler via a call to <see cref="RemoveEventHandler(string, object)"/>.</param>
        /// <param name="handler">The handler to register.</param>
        protected internal void AddEventHandler(string eventName, object key, Action<object> handler)
        {
            // One lock guards both the outer map and every registry, so adding and removing
            // handlers from other threads stays consistent.
            lock (_eventHandlerRegistriesLock)
            {
                EventHandlerRegistry registry;

                if (!_eventHandlerRegistries.TryGetValue(eventName, out registry))
                {
                    registry = new EventHandlerRegistry();

                    _eventHandlerRegistries.Add(eventName, registry);
                }

                // A duplicate key throws, because replacing the handler quietly would make
                // removing by key unclear.
                if (registry.ContainsKey(key))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Subscription with key: {0} for event: {1} already exist.", key, eventName));
                }

                registry.Add(key, handler);
            }
        }

        /// <summary>
        /// Adds an event handler.
        /// <para>To be able to remove the handler you must use the <paramref name="key"/> that was used to add.</para>
        /// </summary>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="key">A key used to identify the handler. By passing the same key you will be able to remove the handler via a call to <see cref="RemoveEventHandler(string, object)"/>.</param>
        /// <param name="handler">The handler to register.</param>
        protected internal void AddEventHandler<TArgs>(string eventName, object key, Action<TArgs> handler)
        {
            // The argument is cast when the event is raised, so a mismatched argument type throws
            // an InvalidCastException inside the handler call.
            AddEventHandler(eventName, key, args => handler((TArgs)args));
        }

        /// <summary>
        /// Adds an event handler.
        /// <para>A key will be generated internally and returned to be able to remove the handler at a later stage.</para>
        /// </summary>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="handler">The handler to register.</param>
        protected internal object AddEventHandler<TArgs>(string eventName, Action<TArgs> handler)
        {
            var key = Guid.NewGuid();

            AddEventHandler(eventName, key, args => handler((TArgs)args));

            return key;
        }

        /// <summary>
        /// Adds an event handler.
        /// <para>A key will be generated internally and returned to be able to remove the handler at a later stage.</para>
        /// </summary>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="handler">The handler to register.</param>
        protected internal object AddEventHandler(string eventName, Action<object> handler)
        {
            var key = Guid.NewGuid();

            AddEventHandler(eventName, key, handler);

            return key;
        }

        /// <summary>
        /// Removes an event handler.
        /// </summary>
        /// <param name="eventName">The name of the event which this handler subscribed to.</param>
        /// <param name="key">The key used when adding the handler.</param>
        protected internal void RemoveEventHandler(string eventName, object key)
        {
            // A null key is ignored, so passing the result of a failed or skipped registration is
            // harmless.
            if (key == null)
            {
                return;
            }

            lock (_eventHandlerRegistriesLock)
            {
                EventHandlerRegistry registry;

                if (!_eventHandlerRegistries.TryGetValue(eventName, out registry))
                {
                    return;
                }

                // An unknown key is ignored. An empty registry stays in the map.
                registry.Remove(key);
            }
        }

        /// <summary>
        /// Raises an event.
        /// </summary>
        /// <param name="eventName">The name of the event.</param>
        /// <param name="args">The arguments.</param>
        protected void RaiseEvent(string eventName, object args)
        {
            // Handlers are copied under the lock and called outside it, so a handler can add or
            // remove handlers without deadlock or a changed-collection error.
            foreach (var handler in GetEventHandlers(eventName))
            {
                // Each handler is dispatched on its own, so a subclass that marshals to another
                // thread queues each one separately.
                InvokeOnDomainThread(() => handler(args));
            }
        }

        /// <summary>
        /// Override this method to intercept the event raising and invoke on a specific thread.
        /// </summary>
        /// <param name="action">The event to invoke.</param>
        protected virtual void InvokeOnDomainThread(Action action)
        {
            action();
        }

        private Action<object>[] GetEventHandlers(string eventName)
        {
            lock (_eventHandlerRegistriesLock)
            {
                EventHandlerRegistry registry;

                if (!_eventHandlerRegistries.TryGetValue(eventName, out registry))
                {
                    // An event with no registry raises nothing.
                    return new Action<object>[0];
                }

                return registry.Values.ToArray();
            }
        }
    }
}
