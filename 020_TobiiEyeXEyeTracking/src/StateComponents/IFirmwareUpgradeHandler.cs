/*
 * Contract exposing an AvailabilityStatus with change notification and two queries for readiness
 * and upgrade status.
 */
using System;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    internal interface IFirmwareUpgradeHandler
    {
        event Action<AvailabilityStatus> FwStatusChanged;
        AvailabilityStatus FwStatus { get; }
        bool CheckDeviceReady();
        AvailabilityStatus HandleFirmwareUpgrade();
    }
}
