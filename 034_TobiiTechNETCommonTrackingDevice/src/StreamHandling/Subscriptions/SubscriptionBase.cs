/*
 * Relays a shared singleton stream to subscribers, either directly or through an invoker. With no
 * invoker, each handler is attached to the singleton's Data event as it is, and _handler mirrors
 * them so that Dispose can detach each one. With an invoker, one private relay stays attached
 * while any handler exists and forwards each item through the invoker to all current handlers.
 */
using System;
using System.Linq;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal abstract class SubscriptionBase<TData> where TData : class
    {
        protected readonly ISingletonStreamSubscription<TData> SingletonSubscription;
        private readonly IInvoker _invoker;
        private EventHandler<TData> _handler;

        protected SubscriptionBase(ISingletonStreamSubscription<TData> singletonSubscription, IInvoker invoker = null)
        {
            SingletonSubscription = singletonSubscription;
            _invoker = invoker;
        }

        public void Dispose()
        {
            if (_invoker == null)
            {
                if (_handler == null)
                {
                    return;
                }

                foreach (var h in _handler.GetInvocationList().Select(x => x as EventHandler<TData>))
                {
                    SingletonSubscription.Data -= h;
                }
            }
            else
            {
                SingletonSubscription.Data -= SingletonSubscription_Data;
            }
        }

        public event EventHandler<TData> Data
        {
            add
            {
                // For example, with an invoker, adding two handlers attaches the relay once;
                // removing one keeps the relay, and removing both detaches it.
                var firstInvocation = _handler == null;
                _handler += value;
                if (_invoker == null)
                {
                    SingletonSubscription.Data += value;
                }
                else if (firstInvocation)
                {
                    SingletonSubscription.Data += SingletonSubscription_Data;
                }
            }
            remove
            {
                _handler -= value;
                if (_invoker == null)
                {
                    SingletonSubscription.Data -= value;
                }
                else if (_handler == null)
                {
                    SingletonSubscription.Data -= SingletonSubscription_Data;
                }
            }
        }

        /// <summary>
        /// The handler list is read when the invoker runs the action, not when the item arrived.
        /// </summary>
        private void SingletonSubscription_Data(object sender, TData e) =>
            _invoker.Invoke(() => _handler?.Invoke(sender, e));
    }
}
