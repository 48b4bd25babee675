using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device;

namespace Tobii.Experience.Streaming.DeviceAdapter.Devices
{
    /// <summary>
    /// The devices with the streams and command handlers of the device in use; the streams and
    /// handlers stay the same objects when the device changes.
    /// </summary>
    public interface IDevicesAndStreams
    {
        IDevices Devices { get; }
        IDeviceStreams DeviceStreams { get; }
        ICommandInterfaces CommandInterfaces { get; }
    }
}
