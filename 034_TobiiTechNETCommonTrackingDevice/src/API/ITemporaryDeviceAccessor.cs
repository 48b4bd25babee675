/*
 * Gives access to an IDevices instance through one read-only property.
 */
using Tobii.Experience.Streaming.DeviceAdapter.Devices;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{
    public interface ITemporaryDeviceAccessor
    {
        IDevices Devices { get; }
    }
}
