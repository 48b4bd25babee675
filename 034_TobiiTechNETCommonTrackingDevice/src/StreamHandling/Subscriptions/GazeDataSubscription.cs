/*
 * Exposes the shared gaze data stream as a subscription that reports StreamType.GazeData. The
 * shared source and the invoker go to SubscriptionBase, which forwards handlers either directly or
 * through the invoker.
 */
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.RawGaze;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class GazeDataSubscription : SubscriptionBase<GazeData>, IGazeDataSubscription
    {
        public GazeDataSubscription(ISingletonStreamSubscription<GazeData> singletonSubscription, IInvoker invoker)
            : base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.GazeData;
    }
}
