/*
 * Stream subscription whose Data event delivers FaceIdStateData values from the shared streaming
 * domain.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.FaceIdState;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.FaceId
{

    public interface IFaceIdStateSubscription : IStreamSubscription
    {
        event EventHandler<FaceIdStateData> Data;
    }
}
