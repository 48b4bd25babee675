/*
 * Stream subscription whose Data event delivers PresenceData, a separate stream from UserPresence.
 */
using System;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;

namespace Tobii.Tech.NETCommon.TrackingDevice.API.Presence
{

    public interface IPresenceSubscription : IStreamSubscription
    {
        event EventHandler<PresenceData> Data;
    }
}
