/*
 * Supplies a list of stream types through its read-only PrivacyStreams property.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Experience.Streaming.Api.StreamSelectors
{
    public interface IPrivacyPresenceStreamSelector
    {
        List<StreamType> PrivacyStreams { get; }
    }
}
