/*
 * Declares a provider of the stream types chosen for screen dimming.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    public interface IDimPresenceStreamSelector
    {
        List<StreamType> DimScreenStreams { get; }
    }
}
