/*
 * Stream subscription whose Data event delivers LowFreqHeadPositionData values from the shared
 * streaming domain namespace.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowFreqHeadPosition;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.LowFreqHeadPosition
{

    public interface ILowFreqHeadPositionSubscription : IStreamSubscription
    {
        event EventHandler<LowFreqHeadPositionData> Data;
    }
}
