/*
 * Declares a provider of the stream types chosen for privacy presence.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    public interface IPrivacyPresenceStreamSelector
    {
        List<StreamType> PrivacyStreams { get; }
    }
}
