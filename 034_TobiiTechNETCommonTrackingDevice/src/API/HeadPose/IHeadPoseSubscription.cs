/*
 * Stream subscription whose Data event delivers HeadPoseData values from the shared streaming
 * domain.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.HeadPose;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.HeadPose
{
    public interface IHeadPoseSubscription : IStreamSubscription
    {
        event EventHandler<HeadPoseData> Data;
    }
}
