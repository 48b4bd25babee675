/*
 * Exposes the shared user presence stream as a subscription that reports StreamType.UserPresence.
 * It passes the singleton source and the invoker to SubscriptionBase, which forwards each handler
 * directly or through the invoker.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.UserPresence;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class UserPresenceSubscription : SubscriptionBase<UserPresenceData>, IUserPresenceSubscription
    {
        public UserPresenceSubscription(ISingletonStreamSubscription<UserPresenceData> singletonSubscription, IInvoker invoker)
            : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.UserPresence;
    }
}
