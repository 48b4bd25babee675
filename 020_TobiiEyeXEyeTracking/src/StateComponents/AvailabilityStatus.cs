/*
 * Firmware availability states reported by IFirmwareUpgradeHandler; Unavailable is an alias of
 * NotAvailable, both 0.
 */
namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public enum AvailabilityStatus
    {
        NotAvailable = 0,
        FirmwareNotChecked = 1,
        Available = 2,
        FirmwareUpgradeNeeded = 3,
        FirmwareUpgradeInProgress = 4,
        Blocked = 5,
        Unavailable = NotAvailable
    }
}
