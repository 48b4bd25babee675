/*
 * The kind of change reported for one device URL in DeviceListChanged events.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public enum DeviceListChangeType
    {
        Added,
        Changed,
        Removed
    }
}
