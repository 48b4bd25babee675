/*
 * Stream subscription whose Data event delivers AmbientLightLevelData values from the shared
 * streaming domain.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.AmbientLight
{

    public interface IAmbientLightLevelSubscription : IStreamSubscription
    {
        event EventHandler<AmbientLightLevelData> Data;
    }
}
