using Tobii.Experience.Streaming.DeviceAdapter.Devices;
using Tobii.Tech.NETCommon.TrackingDevice.API;

namespace Tobii.Configuration.StreamEngine
{
    /// <summary>
    /// The devices of the stream engine connection.
    /// </summary>
    public class TemporaryDeviceAccessor : ITemporaryDeviceAccessor
    {
        private readonly IDevicesAndStreams _devicesAndStreams;

        public TemporaryDeviceAccessor(IDevicesAndStreams devicesAndStreams)
        {
            _devicesAndStreams = devicesAndStreams;
        }

        public IDevices Devices => _devicesAndStreams.Devices;
    }
}
