/*
 * Keeps a list of client callback channels for each event identifier and delivers events to them
 * through reflection. Subscribe and Unsubscribe act on the callback channel of the current service
 * operation, taken from DuplexServiceBase, and raise SubscribersChanged. FireEvent finds the
 * callback-contract method whose EventIdentifierAttribute matches the identifier and invokes it on
 * each subscriber, on the thread pool unless DisableAsyncEvents is overridden to return true. A
 * subscriber is dropped when its channel raises Closed or when a call to it fails with a
 * communication error. This class changes the subscription lists only while holding _syncRoot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Tobii.QuavaRia.Common.Logging;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Common.ServiceBase
{
    /// <summary>
    /// Provide subscription logic.
    /// </summary>
    /// <typeparam name="TCallbackContract">The type of the callback contract.</typeparam>
    /// <typeparam name="TEventId">
    /// The type of the event id. This type must be an enum.
    /// </typeparam>
    public abstract class SubscriptionService<TCallbackContract, TEventId> : DuplexServiceBase<TCallbackContract>
        where TCallbackContract : class
    {
        private readonly IErrorReportingService _errorReportingService;
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Cache from event identifier to callback method, filled by GetEventCallbackMethod. Only
        /// successful lookups are stored, so an identifier with no method is searched again on
        /// every call.
        /// </summary>
        private readonly Dictionary<TEventId, MethodInfo> _eventMethodMappings = new Dictionary<TEventId, MethodInfo>();
        /// <summary>
        /// Keys are added on first subscription and never removed, so a list can become empty and
        /// remain in the dictionary.
        /// </summary>
        private readonly Dictionary<TEventId, List<TCallbackContract>> _subscriptions = new Dictionary<TEventId, List<TCallbackContract>>();

        /// <summary>
        /// Event args for the SubscribersChanged event.
        /// </summary>
        public class SubscriptionsChangedEventArgs : EventArgs
        {
            /// <summary>
            /// Gets the event id.
            /// </summary>
            public TEventId EventId { get; private set; }

            /// <summary>
            /// If there are subscribers to the event.
            /// </summary>
            public bool HasSubscribers { get; private set; }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="eventId"></param>
            /// <param name="hasSubscribers"></param>
            public SubscriptionsChangedEventArgs(TEventId eventId, bool hasSubscribers)
            {
                EventId = eventId;
                HasSubscribers = hasSubscribers;
            }
        }

        /// <summary>
        /// Creates a new instance of type <see cref="SubscriptionService{TCallbackContract,TEventId}" />.
        /// </summary>
        /// <param name="errorReportingService">Service for reporting errors.</param>
        protected SubscriptionService(IErrorReportingService errorReportingService)
        {
            if(errorReportingService == null)
            {
                throw new ArgumentNullException("errorReportingService");
            }

            _errorReportingService = errorReportingService;
        }

        /// <summary>
        /// Gets the error reporting service.
        /// </summary>
        protected IErrorReportingService ErrorReportingService
        {
            get { return _errorReportingService; }
        }

        /// <summary>
        /// Gets a value indicating whether asynchronous events are disabled.
        /// </summary>
        protected virtual bool DisableAsyncEvents
        {
            // When overridden to return true, FireEvent calls the subscribers one after another on
            // the calling thread, while still holding _syncRoot.
            get { return false; }
        }

        /// <summary>
        /// Subscribe to an event.
        /// </summary>
        /// <param name="eventId">
        ///     The event identifier.
        /// </param>
        public virtual void Subscribe(TEventId eventId)
        {
            lock (_syncRoot)
            {
                // Must run inside a service operation, because the channel comes from the current
                // operation context.
                TCallbackContract callbackChannel = GetCallbackChannel();
                ICommunicationObject communicationChannel = callbackChannel as ICommunicationObject;

                if (communicationChannel != null)
                {
                    // The handler is attached on every call, so a client subscribed to two events
                    // gets it twice. On close, the second removal finds nothing and does nothing.
                    communicationChannel.Closed += OnClientClosed;
                }

                if (!_subscriptions.ContainsKey(eventId))
                {
                    _subscriptions[eventId] = new List<TCallbackContract>();
                }

                // A duplicate subscription of one channel to one event is ignored, but
                // SubscribersChanged is still raised with true, and it is raised while the lock is
                // held.
                if (!_subscriptions[eventId].Contains(callbackChannel))
                {
                    _subscriptions[eventId].Add(callbackChannel);
                }

                OnSubscribersChanged(this, new SubscriptionsChangedEventArgs(eventId, true));
            }
        }

        /// <summary>
        /// Unsubscribe to an event.
        /// </summary>
        /// <param name="eventId">The event.</param>
        public virtual void Unsubscribe(TEventId eventId)
        {
            // Unlike Subscribe, this raises the event after the lock is released, using a count
            // taken inside the lock. Two subscribers minus one gives true; an identifier never
            // subscribed gives false.
            bool hasSubscribers;
            lock (_syncRoot)
            {
                if (_subscriptions.ContainsKey(eventId))
                {
                    TCallbackContract callbackChannel = GetCallbackChannel();
                    _subscriptions[eventId].Remove(callbackChannel);
                }
                hasSubscribers = _subscriptions.ContainsKey(eventId) && _subscriptions[eventId].Count > 0;
            }

            OnSubscribersChanged(this, new SubscriptionsChangedEventArgs(eventId, hasSubscribers));
        }

        /// <summary>
        /// Fire event to subscribers.
        /// The event is asynchronous.
        /// </summary>
        /// <param name="eventId">Event to fire.</param>
        /// <param name="args">Argument to be passed to the subscribers.</param>
        public virtual void FireEvent(TEventId eventId, params object[] args)
        {
            lock (_syncRoot)
            {
                // Firing an identifier that was never subscribed does nothing. Once the key
                // exists, even with an empty list, a missing callback method throws.
                if (_subscriptions.ContainsKey(eventId))
                {
                    var methodInfo = GetEventCallbackMethod(typeof(TCallbackContract), eventId);
                    if (methodInfo != null)
                    {
                        // ToArray takes a snapshot of the list, so RemoveSubscriber, which can run
                        // inside this loop when events are synchronous, cannot invalidate the
                        // enumeration.
                        foreach (TCallbackContract subscriber in _subscriptions[eventId].ToArray())
                        {
                            // The subscriber and the method travel in the state array. The closure
                            // captures args, so every subscriber receives the same argument
                            // objects.
                            WaitCallback callback = (data) =>
                            {
                                TCallbackContract client = default(TCallbackContract);

                                try
                                {
                                    var @params = data as object[];
                                    if (!(data is object[])) throw new ArgumentException("Received object is null");
                                    client = @params[0] as TCallbackContract;
                                    var method = @params[1] as MethodInfo;

                                    if (method == null)
                                    {
                                        throw new ArgumentException("MethodInfo is null");
                                    }

                                    if (client == null)
                                    {
                                        throw new ArgumentException("TCallbackContract is null");
                                    }

                                    // Reflection wraps an exception thrown by the target method in
                                    // a TargetInvocationException, which is why the general
                                    // handler below checks InnerException for a
                                    // CommunicationException. An ArgumentException from Invoke
                                    // itself, such as an argument of the wrong type, lands in the
                                    // first handler.
                                    method.Invoke(client, args);
                                }
                                catch (ArgumentException e)
                                {
                                    _errorReportingService.LogWarnFormat(e, "Argument exception ({0}) calling event '{1}' on client proxy.", e.Message, eventId);
                                }
                                catch (Exception e)
                                {
                                    // -1 marks that the client could not be taken from the state.
                                    var hash = client != null ? client.GetHashCode() : -1;
                                    if (e.InnerException is CommunicationException)
                                    {
                                        _errorReportingService.LogWarnLogarithmic("Error calling event " + eventId + " on client proxy for subscriber " + hash + ", removing subscriber due to communication error.", e);
                                        // RemoveSubscriber takes _syncRoot. On a pool thread it
                                        // waits for FireEvent to release the lock; in synchronous
                                        // mode the same thread already holds it and re-enters.
                                        RemoveSubscriber(client);
                                    }
                                    else
                                    {
                                        _errorReportingService.LogWarnLogarithmic("Error calling event " + eventId + " on client proxy for subscriber " + hash + ".", e);
                                    }
                                }
                            };

                            var state = new object[] { subscriber, methodInfo };

                            if (!DisableAsyncEvents)
                            {
                                ThreadPool.QueueUserWorkItem(callback, state);
                            }
                            else
                            {
                                callback.Invoke(state);
                            }
                        }
                    }
                    else
                    {
                        // Thrown while the lock is held, before any subscriber is called.
                        throw new InvalidMessageContractException("No method in the callback contract defined the EventIdentifierAttribute with identifier " + eventId);
                    }
                }
            }
        }

        /// <summary>
        /// Event indicating there is a change regarding service event subscribers.
        /// </summary>
        public event EventHandler<SubscriptionsChangedEventArgs> SubscribersChanged;
        private void OnSubscribersChanged(object sender, SubscriptionsChangedEventArgs eventArgs)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot make the call hit null.
            EventHandler<SubscriptionsChangedEventArgs> handler = SubscribersChanged;
            if(handler != null)
            {
                handler(sender, eventArgs);
            }
        }

        /// <summary>
        /// Get service event subscribers.
        /// </summary>
        /// <param name="id">The event identifier.</param>
        /// <returns>Subscribers.</returns>
        public IList<TCallbackContract> GetSubscribersByEventId(TEventId id)
        {
            List<TCallbackContract> list;
            // Returns the stored list itself, not a copy, so it reflects later changes. An unknown
            // identifier yields a new empty list that is not stored.
            if (!_subscriptions.TryGetValue(id, out list))
            {
                return new List<TCallbackContract>();
            }
            return list;
        }

        private void RemoveSubscriber(TCallbackContract subscriber)
        {
            // The subscriber is removed from every event list, while the keys stay.
            lock (_syncRoot)
            {
                foreach (var subscriptions in _subscriptions.Values)
                {
                    subscriptions.Remove(subscriber);
                }
            }
        }

        /// <summary>
        /// Get callback method associated with event.
        /// </summary>
        /// <param name="callbackContract">Type of callback contract.</param>
        /// <param name="eventId">Event indentifier.</param>
        /// <returns>Method related to event.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public MethodInfo GetEventCallbackMethod(Type callbackContract, TEventId eventId)
        {
            if (_eventMethodMappings.ContainsKey(eventId))
            {
                return _eventMethodMappings[eventId];
            }

            // Identifier is compared to the boxed eventId with Equals, so it must be of type
            // TEventId as well as equal. An attribute given the int 3 never matches the enum value
            // 3. Only the first EventIdentifierAttribute on a method is checked.
            var methods = callbackContract.FindMembers(MemberTypes.Method, BindingFlags.Public | BindingFlags.Instance, (m, o) =>
            {
                object[] attributes = m.GetCustomAttributes(typeof(EventIdentifierAttribute), true);
                return (attributes.Length > 0) && ((EventIdentifierAttribute)attributes[0]).Identifier.Equals(eventId);
            }, null);

            if (methods.Length > 0)
            {
                // When several methods carry the identifier, the first one returned by FindMembers
                // is used.
                var method = (MethodInfo)methods[0];
                _eventMethodMappings[eventId] = method;
                return method;
            }

            // Methods declared only on inherited interfaces are not returned for an interface
            // type, so each interface is searched recursively. The first hit is cached under the
            // same identifier.
            foreach (var interfaceType in callbackContract.GetInterfaces())
            {
                var method = GetEventCallbackMethod(interfaceType, eventId);
                if (method != null)
                {
                    _eventMethodMappings[eventId] = method;
                    return method;
                }
            }
            return null;
        }

        private void OnClientClosed(object sender, EventArgs e)
        {
            try
            {
                _errorReportingService.LogDebug("Client proxy closed, removing subscriber.");
                // The sender is the closed callback channel. A failed cast is logged as an error
                // instead of propagating out of the Closed event.
                RemoveSubscriber((TCallbackContract) sender);
            }
            catch(InvalidCastException icEx)
            {
                _errorReportingService.LogError("Error removing subscriptions of closed client proxy.", icEx);
            }
        }
    }
}
