/*
 * Chooses which device streams to request by default, based on their current availability. It
 * picks at most one presence stream, preferring Presence over UserPresence, and adds
 * AmbientLightLevel when that stream is available. The list is rebuilt on every read of
 * DefaultStreams, so it follows changes in availability, and each caller gets a new list.
 */
using System.Collections.Generic;
using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Experience.Streaming.Domain.Streams.Device;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Experience.Streaming.Api.StreamSelectors
{
    internal class DefaultPresenceStreamSelector : IDefaultPresenceStreamSelector
    {
        private readonly IDeviceStreams _deviceStreams;

        public List<StreamType> DefaultStreams => SelectDefaultStreams();

        public DefaultPresenceStreamSelector(IDevicesAndStreams devicesAndStreams)
        {
            _deviceStreams = devicesAndStreams.DeviceStreams;
        }

        private List<StreamType> SelectDefaultStreams()
        {
            var defaultStreamList = new List<StreamType>();

            // The two presence types are exclusive. For example, if Presence, UserPresence and
            // ambient light are all available, the result is Presence followed by
            // AmbientLightLevel. If neither presence stream is available, the list holds no
            // presence entry.
            if (_deviceStreams.Presence.Availability.Available)
            {
                defaultStreamList.Add(StreamType.Presence);
            }
            else if (_deviceStreams.UserPresence.Availability.Available)
            {
                defaultStreamList.Add(StreamType.UserPresence);
            }

            if(_deviceStreams.AmbientLightLevel.Availability.Available)
            {
                defaultStreamList.Add(StreamType.AmbientLightLevel);
            }

            return defaultStreamList;
        }
    }
}
