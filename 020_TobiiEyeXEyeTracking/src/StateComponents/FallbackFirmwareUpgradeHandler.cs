/*
 * Firmware handler with no upgrade path: its status is set from outside, and it reports the device
 * ready only while that status is Available.
 */
using System;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    internal class FallbackFirmwareUpgradeHandler : IFirmwareUpgradeHandler
    {
        private AvailabilityStatus _fwStatus;

        public AvailabilityStatus FwStatus
        {
            get { return _fwStatus;}
            set
            {
                // Assigning the same value again raises no FwStatusChanged event.
                if (_fwStatus == value)
                {
                    return;
                }
                _fwStatus = value;
                var handler = FwStatusChanged;
                if (handler != null)
                {
                    handler(_fwStatus);
                }
            }
        }

        public event Action<AvailabilityStatus> FwStatusChanged;

        public bool CheckDeviceReady()
        {
            return FwStatus == AvailabilityStatus.Available;
        }

        public AvailabilityStatus HandleFirmwareUpgrade()
        {
            // Performs no upgrade and just returns the current status.
            return FwStatus;
        }
    }
}
