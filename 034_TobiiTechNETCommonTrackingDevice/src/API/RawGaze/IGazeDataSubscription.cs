/*
 * Stream subscription whose Data event delivers raw GazeData values from the streaming domain.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.Gaze;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.RawGaze
{
    public interface IGazeDataSubscription : IStreamSubscription
    {
        event EventHandler<GazeData> Data;
    }
}
