/*
 * A typed subscription for combined advanced gaze data. SubscriptionBase handles delivery from the
 * shared singleton through the caller's invoker; this class only fixes the data type and reports
 * StreamType.CombinedAdvancedGaze.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.CombinedAdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class CombinedAdvancedGazeSubscription : SubscriptionBase<CombinedAdvancedGazeData>, ICombinedAdvancedGazeSubscription
    {
        public CombinedAdvancedGazeSubscription(ISingletonStreamSubscription<CombinedAdvancedGazeData> singletonSubscription, IInvoker invoker) :
            base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.CombinedAdvancedGaze;
    }
}
