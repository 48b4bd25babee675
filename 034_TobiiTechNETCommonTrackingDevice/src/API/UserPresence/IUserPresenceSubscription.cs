/*
 * Stream subscription whose Data event delivers UserPresenceData, a separate stream from the
 * Presence stream type.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.UserPresence
{

    public interface IUserPresenceSubscription : IStreamSubscription
    {
        event EventHandler<UserPresenceData> Data;
    }
}
