/*
 * A typed subscription for filtered combined advanced gaze data. It relies on SubscriptionBase to
 * deliver data from the shared singleton through the caller's invoker, and only fixes the payload
 * type and reports StreamType.FilteredCombinedAdvancedGaze.
 */
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.SingletonSubscriptions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class FilteredCombinedAdvancedGazeSubscription : SubscriptionBase<FilteredCombinedAdvancedGazeData>, IFilteredCombinedAdvancedGazeSubscription
    {
        public FilteredCombinedAdvancedGazeSubscription(ISingletonStreamSubscription<FilteredCombinedAdvancedGazeData> singletonSubscription, IInvoker invoker) :
            base(singletonSubscription, invoker)
        {
        }

        public StreamType StreamType => StreamType.FilteredCombinedAdvancedGaze;
    }
}
