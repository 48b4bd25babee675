using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Tobii.EyeX
{
    /// <summary>
    /// This class provides functions for managing event handlers, raising events, and invoking the
    /// event handler delegates on the domain thread.
    /// </summary>
    public abstract class EventHandlingBase
    {
        /// <summary>Registry for event handlers by event.</summary>
        private readonly Dictionary<string, EventHandlerRegistry> _eventHandlerRegistries = new Dictionary<string, EventHandlerRegistry>();

        /// <summary>Lock for event handler registry.</summary>
        private readonly object _eventHandlerRegistriesLock = new object();

        /// <summary>
        /// Adds an event handler.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="key">Key identifying the subscriber.</param>
        /// <param name="handler">Event handler.</param>
        /// <exception cref="System.InvalidOperationException">Thrown if a subscription with the same key already exists.</exception>
        protected internal void AddEventHandler(string eventName, object key, Action<object> handler)
        {
            // The registry is created on first subscription and never removed, even after its last
            // handler goes, so later lookups for that event name still find it.
            EventHandlerRegistry eventHandlers;

            lock (_eventHandlerRegistriesLock)
            {
                if (!_eventHandlerRegistries.TryGetValue(eventName, out eventHandlers))
                {
                    eventHandlers = new EventHandlerRegistry();
                    _eventHandlerRegistries.Add(eventName, eventHandlers);
                }

                // Keys are compared with the key object's own equality, so two distinct objects
                // that compare equal count as the same subscriber.
                if (eventHandlers.ContainsKey(key))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "Subscription with key: {0} for event: {1} already exist.", key, eventName));
                }

                eventHandlers.Add(key, handler);
            }
        }

        /// <summary>
        /// Adds an event handler. When the event is subsequently raised, the 
        /// supplied handler will be called with the <typeparamref name="TArgs"/> 
        /// supplied to <see cref="RaiseEvent(string,object)"/>.
        /// </summary>
        /// <typeparam name="TArgs">Event argument type</typeparam>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="key">Key identifying the subscriber.</param>
        /// <param name="handler">Event handler.</param>
        /// <exception cref="System.InvalidOperationException">Thrown if a subscription with the same key already exists.</exception>
        protected internal void AddEventHandler<TArgs>(string eventName, object key, Action<TArgs> handler)
        {
            // The cast happens at raise time, so a wrong argument type surfaces as an
            // InvalidCastException inside the handler call, not here.
            AddEventHandler(eventName, key, args => handler((TArgs)args));
        }

        /// <summary>
        /// Adds an anonymous event handler. When the event is subsequently raised, the 
        /// supplied handler will be called with the <typeparamref name="TArgs"/> 
        /// supplied to <see cref="RaiseEvent(string,object)"/>.
        /// </summary>
        /// <typeparam name="TArgs">Event argument type</typeparam>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="handler">Event handler.</param>
        /// <exception cref="System.InvalidOperationException">Thrown if a subscription with the same key already exists.</exception>
        protected internal object AddEventHandler<TArgs>(string eventName, Action<TArgs> handler)
        {
            // A fresh Guid cannot collide with an existing key, so the duplicate-key exception
            // cannot arise on this path; the returned key is the only way to remove the handler
            // later.
            var key = Guid.NewGuid();
            AddEventHandler(eventName, key, args => handler((TArgs)args));
            return key;
        }

        /// <summary>
        /// Adds an anonymous event handler. When the event is subsequently raised, the 
        /// supplied handler will be called with the data passed to <see cref="RaiseEvent(string,object)"/>.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="handler">Event handler.</param>
        /// <exception cref="System.InvalidOperationException">Thrown if a subscription with the same key already exists.</exception>
        protected internal object AddEventHandler(string eventName, Action<object> handler)
        {
            var key = Guid.NewGuid();
            AddEventHandler(eventName, key, handler);
            return key;
        }

        /// <summary>
        /// Removes an event handler.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="key">Key identifying the subscriber.</param>
        protected internal void RemoveEventHandler(string eventName, object key)
        {
            // A null key is ignored rather than passed on, since Dictionary.Remove throws on a
            // null key; an unknown event name or key is also a silent no-op.
            if (key == null)
            {
                return;
            }

            EventHandlerRegistry eventHandlers;
            lock (_eventHandlerRegistriesLock)
            {
                if (!_eventHandlerRegistries.TryGetValue(eventName, out eventHandlers))
                {
                    return;
                }

                eventHandlers.Remove(key);
            }
        }

        /// <summary>
        /// Raises an event and eventually calls all the current event handler delegates.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="args">The event args.</param>
        protected void RaiseEvent(string eventName, object args)
        {
            // Handlers are copied under the lock and invoked outside it, so a handler may add or
            // remove subscriptions without deadlocking or invalidating the loop; changes apply
            // only to the next raise.
            var actions = GetEventHandlers(eventName);
            foreach (var handler in actions)
            {
                // Each handler is dispatched separately; an exception from one stops the remaining
                // handlers for this raise.
                InvokeOnDomainThread(() => handler(args));
            }
        }

        /// <summary>
        /// Invokes an action on the domain thread. The invoking thread will block waiting for the action to complete.
        /// </summary>
        /// <param name="action">The action.</param>
        protected virtual void InvokeOnDomainThread(Action action)
        {
            // The default runs the action synchronously on the caller's thread; subclasses
            // override this to marshal onto their own thread while still blocking until done.
            action();
        }

        /// <summary>
        /// Gets the event handlers for the specified event.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <returns>The event handlers.</returns>
        private Action<object>[] GetEventHandlers(string eventName)
        {
            lock (_eventHandlerRegistriesLock)
            {
                EventHandlerRegistry registry;
                return _eventHandlerRegistries.TryGetValue(eventName, out registry)
                    ? registry.Values.ToArray()
                    : new Action<object>[0];
            }
        }

        /// <summary>
        /// Event handler registry for a specific event.
        /// </summary>
        private class EventHandlerRegistry : Dictionary<object, Action<object>>
        {
        }
    }
}
