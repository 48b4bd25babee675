/*
 * A typed subscription for the AdvancedGaze stream. Delivery comes from SubscriptionBase over the
 * shared singleton and the caller's invoker; this class only fixes the data type and reports
 * StreamType.AdvancedGaze.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.AdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class AdvancedGazeSubscription : SubscriptionBase<AdvancedGazeData>, IAdvancedGazeSubscription
    {
        public AdvancedGazeSubscription(ISingletonStreamSubscription<AdvancedGazeData> singletonSubscription, IInvoker invoker) :
            base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.AdvancedGaze;
    }
}
