/*
 * Exposes the shared user position guide stream, typed by the IUserPositionGuideData interface, as
 * a subscription that reports StreamType.UserPositionGuide. Forwarding is handled by
 * SubscriptionBase.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.UserPositionGuide;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class UserPositionGuideSubscription : SubscriptionBase<IUserPositionGuideData>, IUserPositionGuideSubscription
    {
        public UserPositionGuideSubscription(ISingletonStreamSubscription<IUserPositionGuideData> singletonSubscription, IInvoker invoker)
            : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.UserPositionGuide;
    }
}
