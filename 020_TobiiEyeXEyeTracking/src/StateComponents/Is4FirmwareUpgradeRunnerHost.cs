/*
 * Wraps a firmware upgrade runner for one tracker and relays its progress to the firmware upgrade
 * state signaller. CheckUpgradeAvailable must run first, because it stores the current version and
 * the latest version and package path that NotifyFirmwareUpgradeAvailable and Upgrade later use.
 * Upgrade passes OnUpgradeStateChanged as the runner's progress callback, which maps runner states
 * to Upgrading, Success or Error signals. A lock and the _upgrading flag order those signals when
 * callbacks and the failure path in Upgrade run on different threads. A registry value decides
 * whether the upgrade waits for an external start signal.
 */
using Microsoft.Win32;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.EyeTracking.DevicesCommunication;
using Tobii.FirmwareUpgrade.Net;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public class Is4FirmwareUpgradeRunnerHost
    {
        /// <summary>
        /// Name of the registry value whose presence requests waiting for a signal before
        /// upgrading.
        /// </summary>
        private const string ShouldWaitForSignalBeforeUpgrade = "DisableAutomaticFirmwareUpdate";
        private readonly string _shouldSignalBeforeUpgradeKey = Tobii.Tech.NETCommon.Registry.RegistryKeys.CommonSettingsRoot;

        private readonly IFirmwareUpgradeRunner<FirmwareUpgradeError, FirmwareUpgradeState> _firmwareUpgradeRunner;
        private readonly IFirmwareUpgradeStateSignaller _firmwareUpgradeStateSignaler;

        /// <summary>
        /// Filled by CheckUpgradeAvailable and read by Upgrade; stays null until a check has run.
        /// </summary>
        private string _latestFirmwarePath;
        private string _latestFirmwareVersion;
        private string _currentFirmwareVersion;
        /// <summary>
        /// True from the first started-type callback until done, failed or unknown; decides whether
        /// an Unknown state is reported as an error.
        /// </summary>
        private bool _upgrading;
        private bool _upgradeAvailable;

        private readonly object _upgradingStateLock = new object();

        public Is4FirmwareUpgradeRunnerHost(IFirmwareUpgradeRunner<FirmwareUpgradeError, FirmwareUpgradeState> firmwareUpgradeRunner, IFirmwareUpgradeStateSignaller firmwareUpgradeStateSignaler)
        {
            _firmwareUpgradeRunner = firmwareUpgradeRunner;
            _firmwareUpgradeStateSignaler = firmwareUpgradeStateSignaler;
        }

        public bool CheckUpgradeAvailable(string platformType, string firmwareVersion)
        {
            _currentFirmwareVersion = firmwareVersion;
            // Both out fields are overwritten on every call, even when no upgrade is found.
            if (_firmwareUpgradeRunner.CheckUpgradeAvailable(platformType, firmwareVersion, out _latestFirmwareVersion, out _latestFirmwarePath))
            {
                // The flag is only set here, never cleared, so the return value stays true once
                // any earlier check found an upgrade.
                _upgradeAvailable = true;
            }
            return _upgradeAvailable;
        }

        public bool CheckShouldSignalBeforeUpdatingFirmware()
        {
            var signalBeforeUpgradeVal = Registry.GetValue(_shouldSignalBeforeUpgradeKey, ShouldWaitForSignalBeforeUpgrade, null);
            // Only presence counts: Registry.GetValue returns null when the key or value is
            // missing, so any stored value, whatever its content, enables waiting.
            var signalBeforeUpgrade = signalBeforeUpgradeVal != null;
            this.LogDebug("Signal before updating?: " + signalBeforeUpgrade);
            return signalBeforeUpgrade;
        }

        public void NotifyFirmwareUpgradeAvailable()
        {
            this.LogDebug("Notifying upgrade state pending");
            // Signals Pending with the current and latest versions only if a check found an
            // upgrade; otherwise it only logs.
            if (_upgradeAvailable)
            {
                _firmwareUpgradeStateSignaler.Signal(FirmwareUpdateInformation.UpdateState.Pending, _currentFirmwareVersion, _latestFirmwareVersion);
            }
        }

        public bool Upgrade(string trackerUri)
        {
            // The runner reports progress through OnUpgradeStateChanged while it works; a returned
            // error other than None counts as failure and signals Error.
            var err = _firmwareUpgradeRunner.Upgrade(trackerUri, _latestFirmwarePath, OnUpgradeStateChanged);
            if (err != FirmwareUpgradeError.None)
            {
                HandleUpgradeFailed();
                return false;
            }
            
            this.LogInfo("Firmware upgrade is finished successfully.");
            return true;
        }

        private void OnUpgradeStateChanged(FirmwareUpgradeState firmwareUpgradeState)
        {
            switch (firmwareUpgradeState)
            {
                case FirmwareUpgradeState.UploadingPackage:
                    // UploadingPackage, Upgrading and DeviceBusy all count as started, and each
                    // signals Upgrading.
                    HandleUpgradeStarted("Firmware upgrade - uploading package file...");
                    break;

                case FirmwareUpgradeState.Upgrading:
                    HandleUpgradeStarted("Firmware upgrade - upgrading...");
                    break;

                case FirmwareUpgradeState.DeviceBusy:
                    HandleUpgradeStarted("Firmware upgrade - device is busy.");
                    break;

                case FirmwareUpgradeState.FirmwareUpgradeDone:
                    HandleUpgradeDone();
                    break;

                case FirmwareUpgradeState.FirmwareUpgradeFailed:
                    HandleUpgradeFailed();
                    break;

                case FirmwareUpgradeState.Unknown:
                    lock (_upgradingStateLock)
                    {
                        this.LogWarning("Got 'unknown error' in update process callback, fw upgrade failed!");
                        // An Unknown state before any started state is only logged, so no Error
                        // signal is sent for an upgrade that never began.
                        if (!_upgrading)
                        {
                            this.LogInfo("Failed to start firmware upgrade.");
                            return;
                        }
                        _firmwareUpgradeStateSignaler.Signal(FirmwareUpdateInformation.UpdateState.Error, "unknown error");
                        _upgrading = false;
                    }
                    break;

                default:
                    this.LogWarning("Unhandled firmware upgrade state: " + firmwareUpgradeState);
                    break;
            }
        }

        private void HandleUpgradeStarted(string message)
        {
            // The lock orders flag updates and signals against the other handlers, which may run
            // on the runner's callback thread.
            lock (_upgradingStateLock)
            {
                _upgrading = true;
                this.LogInfo(message);
                _firmwareUpgradeStateSignaler.Signal(FirmwareUpdateInformation.UpdateState.Upgrading, "upgrading");
            }
        }

        private void HandleUpgradeDone()
        {
            lock (_upgradingStateLock)
            {
                this.LogInfo("Firmware upgrade is complete.");
                _firmwareUpgradeStateSignaler.Signal(FirmwareUpdateInformation.UpdateState.Success, "succeeded");
                _upgrading = false;
            }
        }

        private void HandleUpgradeFailed()
        {
            lock (_upgradingStateLock)
            {
                this.LogWarning("Failed to complete firmware upgrade.");
                _firmwareUpgradeStateSignaler.Signal(FirmwareUpdateInformation.UpdateState.Error, "error");
                _upgrading = false;
            }
        }
    }
}
