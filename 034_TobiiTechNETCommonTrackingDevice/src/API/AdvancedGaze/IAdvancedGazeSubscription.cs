/*
 * Stream subscription that raises a Data event with each AdvancedGazeData.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.AdvancedGaze
{
    public interface IAdvancedGazeSubscription : IStreamSubscription
    {
        event EventHandler<AdvancedGazeData> Data;
    }
}
