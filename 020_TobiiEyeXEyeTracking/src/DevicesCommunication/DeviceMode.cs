/*
 * Names two device modes; values start at 1, so default(DeviceMode) matches neither.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public enum DeviceMode
    {
        PowerSave = 1,

        WakeOnGaze = 2
    }
}
