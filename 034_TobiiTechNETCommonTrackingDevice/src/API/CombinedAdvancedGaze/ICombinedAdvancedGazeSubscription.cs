/*
 * Stream subscription whose Data event delivers CombinedAdvancedGazeData, unlike the per-eye
 * AdvancedGaze stream.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.CombinedAdvancedGaze
{
    public interface ICombinedAdvancedGazeSubscription : IStreamSubscription
    {
        event EventHandler<CombinedAdvancedGazeData> Data;
    }
}
