/*
 * Exposes the shared low-frequency head position stream as a subscription that reports
 * StreamType.LowFreqHeadPosition. It passes the singleton source and the invoker to
 * SubscriptionBase, which handles attaching, detaching and dispatching handlers.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class LowFreqHeadPositionSubscription : SubscriptionBase<LowFreqHeadPositionData>, ILowFreqHeadPositionSubscription
    {
        public LowFreqHeadPositionSubscription(ISingletonStreamSubscription<LowFreqHeadPositionData> singletonSubscription, IInvoker invoker)
            : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.LowFreqHeadPosition;
    }
}
