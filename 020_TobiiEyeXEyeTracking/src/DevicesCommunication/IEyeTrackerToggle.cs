/*
 * Contract for switching devices to match whether eye tracking is enabled, returning a bool.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public interface IEyeTrackerToggle
    {
        bool ToggleDevices(bool eyeTrackingEnabled);
    }
}
