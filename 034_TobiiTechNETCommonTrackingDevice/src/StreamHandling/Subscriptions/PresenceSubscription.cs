/*
 * Exposes the shared presence stream as a subscription that reports StreamType.Presence. The
 * singleton source and the invoker go to SubscriptionBase, which forwards each handler.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.Presence;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class PresenceSubscription : SubscriptionBase<PresenceData>, IPresenceSubscription
    {
        public PresenceSubscription(ISingletonStreamSubscription<PresenceData> singletonSubscription, IInvoker invoker)
            : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.Presence;
    }
}
