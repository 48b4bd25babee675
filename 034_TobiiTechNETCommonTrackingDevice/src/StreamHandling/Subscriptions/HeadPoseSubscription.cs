/*
 * Exposes the shared head pose stream as a subscription that reports StreamType.HeadPose. Handler
 * forwarding and dispatch through the optional invoker are left entirely to SubscriptionBase.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.HeadPose;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class HeadPoseSubscription : SubscriptionBase<HeadPoseData>, IHeadPoseSubscription
    {
        public HeadPoseSubscription(ISingletonStreamSubscription<HeadPoseData> singletonSubscription, IInvoker invoker)
            : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.HeadPose;
    }
}
