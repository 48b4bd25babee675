using System;
using System.Configuration;
using Tobii.QuavaRia.Common.ServiceContracts;

namespace Tobii.QuavaRia.Common.ServiceBase
{
    /// <summary>
    /// Generic subscription client with subscription logic.
    /// </summary>
    /// <typeparam name="TServiceContract">The service contract.</typeparam>
    /// <typeparam name="TEventId">The type of the event identifier (enum).</typeparam>
    public abstract class SubscriptionClient<TServiceContract, TEventId> : DuplexClientBase<TServiceContract>, ISubscriptionService<TEventId>
        where TServiceContract : class, ISubscriptionService<TEventId>
    {
        /// <summary>
        /// Constructor.
        /// Open user-level configuration and initialize SubscriptionClient.
        /// </summary>
        /// <param name="callbackInstance"></param>
        protected SubscriptionClient(Object callbackInstance) : base(callbackInstance)
        {
        }

        /// <summary>
        /// Constructor.
        /// Initialize SubscriptionClient.
        /// </summary>
        /// <param name="callbackInstance"></param>
        /// <param name="configuration">User-level service model configuration.</param>
        protected SubscriptionClient(Object callbackInstance, Configuration configuration) : base(callbackInstance, configuration)
        {
        }

        /// <summary>
        /// Constructor. 
        /// Open user-level configuration and initialize SubscriptionClient.
        /// </summary>
        protected SubscriptionClient()
        {
        }

        /// <summary>
        /// Subscribe to service events.
        /// </summary>
        /// <param name="eventId"></param>
        public void Subscribe(TEventId eventId)
        {
            // Channel is created on first access through the overridden CreateChannel, so the
            // callback instance is already attached to it.
            Channel.Subscribe(eventId);
        }

        /// <summary>
        /// Unsubscribe to service events.
        /// </summary>
        /// <param name="eventId"></param>
        public void Unsubscribe(TEventId eventId)
        {
            // Unsubscribing from an event that was never subscribed is passed on to the service,
            // which ignores it.
            Channel.Unsubscribe(eventId);
        }
    }
}
