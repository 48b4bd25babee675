/*
 * Exposes the shared low-frequency head rotation stream as a subscription that reports
 * StreamType.LowFreqHeadRotation. It hands the singleton source and the invoker to
 * SubscriptionBase, which decides whether handlers attach directly or are called through the
 * invoker.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadRotation;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class LowFreqHeadRotationSubscription : SubscriptionBase<LowFreqHeadRotationData>, ILowFreqHeadRotationSubscription
    {
        public LowFreqHeadRotationSubscription(
            ISingletonStreamSubscription<LowFreqHeadRotationData> singletonSubscription,
            IInvoker invoker) : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.LowFreqHeadRotation;
    }
}
