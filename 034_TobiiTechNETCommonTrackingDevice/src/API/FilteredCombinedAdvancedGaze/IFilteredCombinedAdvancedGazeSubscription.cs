/*
 * Stream subscription whose Data event delivers FilteredCombinedAdvancedGazeData, a separate
 * stream from the unfiltered combined one.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze
{
    public interface IFilteredCombinedAdvancedGazeSubscription : IStreamSubscription
    {
        event EventHandler<FilteredCombinedAdvancedGazeData> Data;
    }
}
