/*
 * Stream subscription whose Data event delivers LowFreqHeadRotationData values from the shared
 * streaming domain namespace.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadRotation;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadRotation
{

    public interface ILowFreqHeadRotationSubscription : IStreamSubscription
    {
        event EventHandler<LowFreqHeadRotationData> Data;
    }
}
