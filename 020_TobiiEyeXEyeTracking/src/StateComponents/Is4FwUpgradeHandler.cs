/*
 * Drives one tracker's firmware status from FirmwareNotChecked to Available or
 * FirmwareUpgradeNeeded, then through FirmwareUpgradeInProgress to Available or Blocked.
 * CheckDeviceReady asks the host whether an upgrade exists, using PlatformType and FirmwareVersion
 * as set from outside. HandleFirmwareUpgrade then either starts the upgrade or, when the host's
 * registry check asks for it, waits for a change on signal.firmwareUpdate.startUpdate. A lock
 * guards the moves out of FirmwareNotChecked and FirmwareUpgradeNeeded, so a check and an upgrade
 * start cannot both change the status.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class Is4FwUpgradeHandler : IFirmwareUpgradeHandler
    {
        private readonly IStateManager _stateManager;
        private readonly Is4FirmwareUpgradeRunnerHost _host;
        private readonly string _url;

        private AvailabilityStatus _fwStatus;
        private readonly object _fwUpgradeInProgressLock = new object();

        public Is4FwUpgradeHandler(
            IStateManager stateManager, 
            Is4FirmwareUpgradeRunnerHost host, 
            string url)
        {
            _stateManager = stateManager;
            _host = host;
            _url = url;

            _fwStatus = AvailabilityStatus.FirmwareNotChecked;
        }

        public string PlatformType { get; set; }
        public string FirmwareVersion { get; set; }

        public AvailabilityStatus FwStatus
        {
            get { return _fwStatus; }
            private set
            {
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
            if (FwStatus != AvailabilityStatus.FirmwareNotChecked)
            {
                // Don't initiate a new check while one is already in progress.
                return false;
            }

            // The host call runs outside the lock, so the status is checked again under the lock
            // before it is changed.
            var updateAvailable = _host.CheckUpgradeAvailable(PlatformType, FirmwareVersion);
            lock (_fwUpgradeInProgressLock)
            {
                if (FwStatus != AvailabilityStatus.FirmwareNotChecked)
                {
                    // Don't change status if HandleFirmwareUpgrade call already started.
                    return false;
                }
                FwStatus = updateAvailable ? AvailabilityStatus.FirmwareUpgradeNeeded : AvailabilityStatus.Available;
            }
            // True only when the check completed here and found no upgrade; for example, a second
            // call after the status became Available returns false.
            return !updateAvailable;
        }

        public AvailabilityStatus HandleFirmwareUpgrade()
        {
            // Any other status, including one still unchecked, is returned unchanged without
            // starting anything.
            if (FwStatus != AvailabilityStatus.FirmwareUpgradeNeeded)
            {
                return FwStatus;
            }

            if (_host.CheckShouldSignalBeforeUpdatingFirmware())
            {
                IDisposable subscription = null;
                subscription = _stateManager
                    .CreateSimpleStateChangedObservable<object>(PropertyPath.Parse("signal.firmwareUpdate.startUpdate"))
                    .Subscribe((o) =>
                    {
                        StartFirmwareUpgrade();
                        // The null check covers a signal that arrives before Subscribe has
                        // returned and the variable is assigned.
                        if (subscription != null)
                        {
                            subscription.Dispose();
                        }
                    });
                // Pending is signalled after subscribing, so a start signal sent in response is
                // caught.
                _host.NotifyFirmwareUpgradeAvailable();
            }
            else
            {
                StartFirmwareUpgrade();
            }
            // Still FirmwareUpgradeNeeded while waiting for the signal; otherwise usually
            // FirmwareUpgradeInProgress, or the final status if the upgrade already finished.
            return FwStatus;
        }

        private void StartFirmwareUpgrade()
        {
            lock (_fwUpgradeInProgressLock)
            {
                // Only one caller can move the status from FirmwareUpgradeNeeded to
                // FirmwareUpgradeInProgress, so the upgrade starts at most once.
                if (FwStatus != AvailabilityStatus.FirmwareUpgradeNeeded)
                {
                    return;
                }
                FwStatus = AvailabilityStatus.FirmwareUpgradeInProgress;
            }

            Task.Run(async () =>
            {
                // The host's blocking Upgrade runs on a thread-pool thread; success maps to
                // Available and failure to Blocked, and each raises FwStatusChanged.
                FwStatus = await Task<bool>.FromResult(_host.Upgrade(_url)) ? AvailabilityStatus.Available : AvailabilityStatus.Blocked;
            });
        }
    }
}
