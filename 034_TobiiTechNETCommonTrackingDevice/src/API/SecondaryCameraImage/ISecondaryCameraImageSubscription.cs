/*
 * Stream subscription whose Data event delivers CameraData frames for the SecondaryCameraImage
 * stream type.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.SecondaryCameraImage;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.SecondaryCameraImage
{

    public interface ISecondaryCameraImageSubscription : IStreamSubscription
    {
        event EventHandler<CameraData> Data;
    }
}
