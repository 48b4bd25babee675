/*
 * Stream subscription whose Data event carries the IUserPositionGuideData interface rather than a
 * concrete data class.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPositionGuide;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.UserPositionGuide
{
    public interface IUserPositionGuideSubscription : IStreamSubscription
    {
        event EventHandler<IUserPositionGuideData> Data;
    }
}
