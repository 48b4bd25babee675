/*
 * Exposes the shared multi-face stream as a subscription that reports StreamType.MultiFace.
 * SubscriptionBase does all handler forwarding, calling handlers directly or through the invoker.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.MultiFace;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class MultiFaceSubscription : SubscriptionBase<MultiFaceData>, IMultiFaceSubscription
    {
        public MultiFaceSubscription(ISingletonStreamSubscription<MultiFaceData> singletonSubscription, IInvoker invoker)
            : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.MultiFace;
    }
}
