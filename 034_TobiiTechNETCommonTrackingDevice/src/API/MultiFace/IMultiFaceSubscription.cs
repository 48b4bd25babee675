/*
 * Stream subscription whose Data event delivers MultiFaceData values from the shared streaming
 * domain.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.MultiFace
{
    public interface IMultiFaceSubscription : IStreamSubscription
    {
        event EventHandler<MultiFaceData> Data;
    }
}
