/*
 * Exposes the shared Peeker stream as a subscription that reports StreamType.Peeker. Handler
 * forwarding and invoker dispatch come from SubscriptionBase.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.Peeker;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class PeekerSubscription : SubscriptionBase<PeekerData>, IPeekerSubscription
    {
        public PeekerSubscription(ISingletonStreamSubscription<PeekerData> singletonSubscription, IInvoker invoker)
            : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.Peeker;
    }
}
