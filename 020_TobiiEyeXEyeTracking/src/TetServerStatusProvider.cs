/*
 * Declares the device and service state enums. DeviceState puts NotInitialized at -2, so
 * default(DeviceState) is NotConnected. TetServiceState values all fit in 0 to 255.
 */
namespace Tobii.EyeX.EyeTracking
{
    public enum DeviceState
    {
        NotInitialized = -2,
        NotConnected = 0,
        FwUpgradeReady = 1,
        FwUpgradeInProgress = 2,
        FwUpgradeDone = 3,
        ApplicationReady = 4,
        ExclusiveStrobe = 5,
        FwUpgradeFailed = 100
    }

    public enum TetServiceState
    {
        ReadyToUse = 0,
        Updating = 1,
        FirmwareVersionHigherThanTetService = 5,
        UpdateFailed = 252,
        UpdateComplete = 253,
        NotConnected = 254,
        NotInitialized = 255
    }
}
