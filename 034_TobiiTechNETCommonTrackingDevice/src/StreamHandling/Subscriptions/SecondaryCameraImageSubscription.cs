/*
 * Exposes the shared secondary camera image stream, carried as CameraData items, as a subscription
 * that reports StreamType.SecondaryCameraImage. SubscriptionBase attaches handlers directly or
 * routes items through the invoker.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.SecondaryCameraImage;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class SecondaryCameraImageSubscription : SubscriptionBase<CameraData>, ISecondaryCameraImageSubscription
    {
        public SecondaryCameraImageSubscription(
            ISingletonStreamSubscription<CameraData> singletonSubscription,
            IInvoker invoker) : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.SecondaryCameraImage;
    }
}
