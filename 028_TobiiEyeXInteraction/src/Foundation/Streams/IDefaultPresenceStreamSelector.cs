/*
 * Declares a provider of the stream types chosen for default presence.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    public interface IDefaultPresenceStreamSelector
    {
        List<StreamType> DefaultStreams { get; }
    }
}
