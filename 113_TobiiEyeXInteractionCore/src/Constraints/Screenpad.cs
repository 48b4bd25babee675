/*
 * Decides whether a supported secondary screen is present. It reads hardware IDs from DuoScreens
 * values under the PlatformSettings subkeys of Windows service registry keys and matches them
 * against the instance IDs of active monitors. A registry monitor on the services root, plus one
 * for each service that has a PlatformSettings subkey, triggers a rescan. License updates, changes
 * to the emulated hardware ID setting, and rescans whose result differs from the last known
 * activity raise ScreenpadConfigChanged. Activity requires the feature license, and with emulation
 * enabled the hardware ID comes from settings instead of the registry.
 */
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Microsoft.Win32;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Constraints
{
    public class Screenpad : IScreenpad
    {
        public event System.EventHandler ScreenpadConfigChanged;

        /// <summary>
        /// Feature license whose presence gates screenpad detection.
        /// </summary>
        private const string ScreenpadSupportLicenseGuid = "A2583A8D-2AFB-464A-8E6D-96E411BA3347";
        /// <summary>
        /// Fallback hardware ID used in emulation when the setting is empty.
        /// </summary>
        private const string SupportedScreenpadHardwareId = @"MONITOR\TSB8888";
        private const string HardwareIdPrefix = @"MONITOR\";
        private const string RegistryWindowsServices = @"SYSTEM\CurrentControlSet\Services";
        private const string PlatformSettingsSubKey = @"PlatformSettings";
        private const string DuoScreenString = "DuoScreens";

        /// <summary>
        /// Prefix length 8 plus 4 gives 12, so an emulated ID such as MONITOR\ABCD passes and
        /// MONITOR\AB does not.
        /// </summary>
        private readonly int _minHardwareIdLength = HardwareIdPrefix.Length + 4;
        private readonly IExtendedSettings _settings;
        private readonly IFeatureLicenseProvider _featureLicenseProvider;
        private readonly IGetDisplayConfigurationStrategy _getDisplayConfigurationStrategy;
        private readonly IRegistryMonitor _windowsServicesRootRegistryMonitor;
        /// <summary>
        /// Per-service registry monitors keyed by service subkey name; only touched under
        /// _monitorLock.
        /// </summary>
        private readonly Dictionary<string, IRegistryMonitor> _registryMonitors = new Dictionary<string, IRegistryMonitor>();
        private readonly object _monitorLock = new object();
        private readonly IRegistryHelper _registryHelper;
        /// <summary>
        /// Hardware IDs from the last registry scan; replaced as a whole under _hardwareIdsLock and
        /// copied out under it before matching.
        /// </summary>
        private readonly List<string> _duoScreensHarwareIds = new List<string>();
        private readonly object _hardwareIdsLock = new object();
        private bool _screenPadIsSupported;
        /// <summary>
        /// Result of the last IsActive call; registry rescans compare against it to decide whether
        /// to notify.
        /// </summary>
        private bool _duoScreenIsActive;
        private readonly IRegistryMonitorFactory _registryMonitorFactory;

        public Screenpad(IExtendedSettings settings, 
            IFeatureLicenseProvider featureLicenseProvider, 
            IGetDisplayConfigurationStrategy getDisplayConfigurationStrategy, 
            IRegistryHelper registryHelper,
            IRegistryMonitorFactory registryMonitorFactory)
        {
            _settings = settings;
            _featureLicenseProvider = featureLicenseProvider;
            _getDisplayConfigurationStrategy = getDisplayConfigurationStrategy;

            _featureLicenseProvider.LicensesUpdated += FeatureLicenseProviderOnLicensesUpdated;
            // Read once here and refreshed on every LicensesUpdated event.
            _screenPadIsSupported = _featureLicenseProvider.HasLicense(ScreenpadSupportLicenseGuid);

            _settings.RegisterForChangeOf(x => x.Emulation.DisplayConfig.SupportedScreenpadHardwareId, NotifyScreenpadConfigChanged);

            _windowsServicesRootRegistryMonitor = registryMonitorFactory.CreateRegistryMonitor(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default), RegistryWindowsServices, false);
            // Changes below the services root re-run the subkey monitor setup, so newly added or
            // removed services get tracked.
            _windowsServicesRootRegistryMonitor.RegistryUpdated += WindowsServicesRegistryUpdated;

            _registryHelper = registryHelper;
            _registryHelper.SetBaseKey(RegistryHive.LocalMachine);
            _registryMonitorFactory = registryMonitorFactory;
            // The helper must point at the local machine services key before the initial
            // evaluation below uses it.
            _registryHelper.Subkey = RegistryWindowsServices;

            // Initial scan, which builds the per-service monitors and loads the hardware IDs.
            UpdateRegistryMonitorsAndEvaluateSetup();
        }

        public string GetMonitorInstanceId()
        {
            // An unlicensed feature or no active monitors yields an empty ID, which IsActive
            // treats as inactive.
            if (!_screenPadIsSupported)
            {
                return string.Empty;
            }

            var activeMonitors = _getDisplayConfigurationStrategy.GetActiveMonitors();
            if (activeMonitors == null || activeMonitors.Count == 0)
            {
                return string.Empty;
            }
            
            // Deferred in a lambda so the registry is re-read only when emulation is off.
            System.Func<string> getMonitorInstanceId = () =>
            {
                EvaluateDuoScreenSetup();
                return GetCompatibleMonitor();
            };


            return _settings.EmulationEnabled ? 
                GetCompatibleEmulatedMonitor() : 
                getMonitorInstanceId();
        }

        public bool IsActive()
        {
            // The stored value is what UpdateRegistryMonitorsAndEvaluateSetup compares its rescan
            // result against.
            _duoScreenIsActive = _screenPadIsSupported && !string.IsNullOrEmpty(GetMonitorInstanceId());
            return _duoScreenIsActive;
        }

        public bool SupportsSimulatedDimming => _settings.Presence.DimScreen.AllowSimulatedScreenpadDimming;
        public float SimulatedDimmingMaximumOpacity => _settings.Presence.DimScreen.SimulatedScreenpadDimmingMaximumOpacity;
        private void NotifyScreenpadConfigChanged()
        {
            ScreenpadConfigChanged?.Invoke(this, System.EventArgs.Empty);
        }

        private void FeatureLicenseProviderOnLicensesUpdated(object sender, System.EventArgs e)
        {
            _screenPadIsSupported = _featureLicenseProvider.HasLicense(ScreenpadSupportLicenseGuid);
            // Raised whether or not the license state actually changed.
            ScreenpadConfigChanged?.Invoke(this, System.EventArgs.Empty);
        }

        private string EmulatedDisplayHardwareId
        {
            get
            {
                string supportedScreenpadHardwareId = _settings.Emulation.DisplayConfig.SupportedScreenpadHardwareId;
                // A null or empty setting falls back to the built-in hardware ID.
                return string.IsNullOrEmpty(supportedScreenpadHardwareId) ? SupportedScreenpadHardwareId : supportedScreenpadHardwareId;
            }
        }

        private void WindowsServicesRegistryUpdated(object sender, System.EventArgs e)
        {
            UpdateRegistryMonitorsAndEvaluateSetup();
        }

        private void UpdateRegistryMonitorsAndEvaluateSetup()
        {
            SetupSubKeyMonitors(_registryHelper.GetAllSubkeysNamesForTobii());
            EvaluateDuoScreenSetup();

            // This check skips the license and emulation paths, so it reflects only registry IDs
            // and active monitors; the event fires when it differs from the last IsActive result.
            var active = !string.IsNullOrEmpty(GetCompatibleMonitor());
            if (active != _duoScreenIsActive)
            {
                NotifyScreenpadConfigChanged();
            }
        }

        private void SetupSubKeyMonitors(IReadOnlyList<string> keys)
        {
            lock (_monitorLock)
            {
                // A null or empty key list returns before cleanup, so existing monitors stay in
                // place.
                if (keys.IsNullOrEmpty()) return;

                foreach (var key in keys)
                {
                    // Existing entries are skipped so no service gets two monitors, and services
                    // without PlatformSettings get none.
                    if (_registryMonitors.ContainsKey(key) || !PlatformSubKeyExists(key)) continue;

                    IRegistryMonitor registryMonitor = _registryMonitorFactory.CreateRegistryMonitor(
                        RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default),
                        RegistryWindowsServices + @"\" + key + @"\" + PlatformSettingsSubKey);
                    registryMonitor.RegistryUpdated += WindowsServicesRegistryUpdated;
                    _registryMonitors.Add(key, registryMonitor);
                }

                // A lazy query for monitors whose service is no longer listed; each loop below
                // evaluates it again.
                var removedMonitors = _registryMonitors.Where(it => keys.All(k => k != it.Key));

                foreach (var removedMonitor in removedMonitors)
                {
                    removedMonitor.Value.RegistryUpdated -= WindowsServicesRegistryUpdated;
                    removedMonitor.Value.Dispose();
                }

                // The keys are copied with ToList first, because removing entries while the lazy
                // query still enumerates the dictionary would throw.
                foreach (var removedMonitor in removedMonitors.Select(k => k.Key).ToList())
                {
                    _registryMonitors.Remove(removedMonitor);
                }
            }
        }

        private bool PlatformSubKeyExists(string root)
        {
            return _registryHelper.HasSubKey(root + @"\" + PlatformSettingsSubKey);
        }

        private void EvaluateDuoScreenSetup()
        {
            var keys = _registryHelper.GetAllSubkeysNamesForTobii();
            // With no service keys, the previous hardware ID list is kept unchanged.
            if (keys.IsNullOrEmpty()) return;

            var hardwareIdList = new List<string>();
            foreach (var key in keys)
            {
                if (!PlatformSubKeyExists(key)) continue;

                var hardwareIds = _registryHelper.ReadAllStringKeys(RegistryWindowsServices + @"\" + key + @"\" + PlatformSettingsSubKey, string.Empty);
                
                foreach (var hardwareId in hardwareIds)
                {
                    // Only the value named DuoScreens is used; other string values under
                    // PlatformSettings are ignored.
                    if(DuoScreenString != hardwareId.Key) continue;
                    // The value is a space-separated list, so MONITOR\AAAA1 MONITOR\BBBB2 yields
                    // two IDs; doubled spaces produce empty entries, which the matching step
                    // skips.
                    hardwareIdList.AddRange(hardwareId.Value.Split(' '));
                }
            }

            lock (_hardwareIdsLock)
            {
                _duoScreensHarwareIds.Clear();
                _duoScreensHarwareIds.AddRange(hardwareIdList);
            }
        }

        private string GetCompatibleMonitor()
        {
            var currentMonitors = _getDisplayConfigurationStrategy.GetActiveMonitors();

            List<string> duoScreensHardwareIds;
            lock (_hardwareIdsLock)
            {
                // Copied under the lock so matching runs without holding it.
                duoScreensHardwareIds = _duoScreensHarwareIds.ToList();
            }

            foreach (var duoScreensHardwareId in duoScreensHardwareIds)
            {
                // Maps a hardware ID to an instance ID prefix: MONITOR\AAAA1 becomes
                // DISPLAY\AAAA1, which must start an active monitor's instance ID. The first ID in
                // registry order that has a match wins.
                var matchingMonitorInstanceIdPattern = duoScreensHardwareId.Replace(HardwareIdPrefix, @"DISPLAY\");
                var matchingCurrentMonitors = currentMonitors.FirstOrDefault(x => !string.IsNullOrEmpty(matchingMonitorInstanceIdPattern) && x.StartsWith(matchingMonitorInstanceIdPattern)) ?? string.Empty;
                if (!string.IsNullOrEmpty(matchingCurrentMonitors))
                {
                    return matchingCurrentMonitors;
                }
            }
            
            this.LogInfo("No compatible monitors were found amongst the active displays: " + string.Join(", ", currentMonitors));
            return string.Empty;
        }


        private string GetCompatibleEmulatedMonitor()
        {
            var monitors = _getDisplayConfigurationStrategy.GetActiveMonitors();

            // Rejects IDs that are empty, lack the MONITOR\ prefix or are shorter than 12
            // characters.
            if (string.IsNullOrEmpty(EmulatedDisplayHardwareId) || !EmulatedDisplayHardwareId.StartsWith(HardwareIdPrefix) || EmulatedDisplayHardwareId.Length < _minHardwareIdLength)
            {
                this.LogInfo("Screenpad hardware id " + (EmulatedDisplayHardwareId ?? "empty") + " can not be used to get monitor instance id. Expected hardware id on format " + HardwareIdPrefix + "XXXX where XXXX can be any combination of digits and numbers with at least 4 characters");
                return string.Empty;
            }
            
            var monitorInstanceIdPattern = EmulatedDisplayHardwareId.Replace(HardwareIdPrefix, @"DISPLAY\");
            // Unlike the registry path, this matches the pattern anywhere in the instance ID, not
            // only at its start.
            return monitors.FirstOrDefault(x => x.Contains(monitorInstanceIdPattern)) ?? string.Empty;
        }
    }
}
