/*
 * Supplies the list of stream types to request by default, through DefaultStreams.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Experience.Streaming.Api.StreamSelectors
{
    public interface IDefaultPresenceStreamSelector
    {
        List<StreamType> DefaultStreams { get; }
    }
}
