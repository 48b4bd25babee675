/*
 * Lists the lifecycle states of a device; Disconnected comes first, so it is the default value.
 */
namespace Tobii.Tech.NETCommon.TrackingDevice.API
{

    public enum DeviceState
    {
        Disconnected,
        Created,
        Started,
        Stopped,
        Paused,
        FirmwareUpdate,
    }
}
