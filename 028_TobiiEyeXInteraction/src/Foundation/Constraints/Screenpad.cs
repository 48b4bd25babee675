/*
 * Decides whether a licensed screenpad display is present by matching hardware ids against the
 * currently active monitors. The ids come from space-separated DuoScreens values under the
 * PlatformSettings key of each service subkey the registry helper lists or, when emulation is
 * enabled, from one configured id. Registry monitors on the Services root and on each
 * PlatformSettings key trigger a rescan. ScreenpadConfigChanged fires when the license, the
 * emulated id setting or the monitor match result changes. IsActive caches its answer so that a
 * later rescan can detect a change in that result.
 */
using Castle.Core.Internal;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Tobii.EyeX.Interaction.Settings;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Registry;
using IRegistryMonitor = Tobii.EyeX.Interaction.Core.Utils.IRegistryMonitor;
using IRegistryMonitorFactory = Tobii.EyeX.Interaction.Core.Utils.IRegistryMonitorFactory;

namespace Tobii.EyeX.Interaction.Foundation.Constraints
{
    public class Screenpad : IScreenpad
    {
        /// <summary>
        /// Feature license id; holding this license is the precondition for any non-empty result
        /// from GetMonitorInstanceId.
        /// </summary>
        private const string ScreenpadSupportLicenseGuid = "A2583A8D-2AFB-464A-8E6D-96E411BA3347";
        /// <summary>
        /// Fallback hardware id used by emulation when the setting is null or empty.
        /// </summary>
        private const string SupportedScreenpadHardwareId  = "MONITOR\\TSB8888";
        private const string HardwareIdPrefix = "MONITOR\\";
        /// <summary>
        /// Shortest acceptable emulated hardware id: the 8-character prefix plus at least 4 more
        /// characters, so 12.
        /// </summary>
        private readonly int _minHardwareIdLength = "MONITOR\\".Length + 4;
        private readonly IExtendedSettings _settings;
        private readonly IFeatureLicenseProvider _featureLicenseProvider;
        private readonly IGetDisplayConfigurationStrategy _getDisplayConfigurationStrategy;
        private readonly IRegistryMonitor _windowsServicesRootRegistryMonitor;
        /// <summary>
        /// One monitor per service's PlatformSettings key, keyed by service subkey name; guarded by
        /// _monitorLock.
        /// </summary>
        private readonly Dictionary<string, IRegistryMonitor> _registryMonitors = new Dictionary<string, IRegistryMonitor>();
        private readonly IRegistryMonitorFactory _registryMonitorFactory;
        private readonly IRegistryHelper _registryHelper;
        private readonly object _monitorLock = new object();
        /// <summary>
        /// Hardware ids from the latest registry scan; replaced as a whole under a lock on the list
        /// itself, so readers see either the old set or the new one.
        /// </summary>
        private readonly List<string> _duoScreensHarwareIds = new List<string>();
        private const string RegistryWindowsServices = @"SYSTEM\CurrentControlSet\Services";
        private const string PlatformSettingsSubKey = @"PlatformSettings";
        private const string DuoScreenString = "DuoScreens";
        private bool _screenPadIsSupported;
        /// <summary>
        /// Result of the last IsActive call, false until it is first called; compared against fresh
        /// registry results to decide whether to raise the change event.
        /// </summary>
        private bool _duoScreenIsActive;

        public Screenpad(IExtendedSettings settings, IFeatureLicenseProvider featureLicenseProvider, IGetDisplayConfigurationStrategy getDisplayConfigurationStrategy,
            IRegistryHelper registryHelper, IRegistryMonitorFactory registryMonitorFactory)
        {
            _settings = settings;
            _featureLicenseProvider = featureLicenseProvider;
            _getDisplayConfigurationStrategy = getDisplayConfigurationStrategy;
            // Subscribing before reading the license means an update arriving after this point
            // still refreshes the flag.
            _featureLicenseProvider.LicensesUpdated += FeatureLicenseProviderOnLicensesUpdated;
            _screenPadIsSupported = _featureLicenseProvider.HasLicense(ScreenpadSupportLicenseGuid);
            // A change to the emulated hardware id only raises the event; the id itself is re-read
            // on each query.
            _settings.RegisterForChangeOf(x => x.Emulation.DisplayConfig.SupportedScreenpadHardwareId, NotifyScreenpadConfigChanged);
            // Watches the Services root so that added or removed services cause the per-service
            // monitors to be rebuilt.
            _windowsServicesRootRegistryMonitor = registryMonitorFactory.CreateRegistryMonitor(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default),
                                                                                               RegistryWindowsServices, false);
            _windowsServicesRootRegistryMonitor.RegistryUpdated += WindowsServicesRegistryUpdated;
            _registryHelper = registryHelper;
            // The helper's base key and subkey must be set before the initial scan below, which
            // reads through them.
            _registryHelper.SetBaseKey(RegistryHive.LocalMachine,RegistryView.Default);
            _registryMonitorFactory = registryMonitorFactory;
            _registryHelper.Subkey = RegistryWindowsServices;
            UpdateRegistryMonitorsAndEvaluateSetup();
        }

        private void NotifyScreenpadConfigChanged()
        {
            ScreenpadConfigChanged?.Invoke(this, EventArgs.Empty);
        }

        private void FeatureLicenseProviderOnLicensesUpdated(object sender, EventArgs e)
        {
            _screenPadIsSupported = _featureLicenseProvider.HasLicense(ScreenpadSupportLicenseGuid);
            ScreenpadConfigChanged?.Invoke(this, EventArgs.Empty);
        }

        private string EmulatedDisplayHardwareId =>
            !string.IsNullOrEmpty(_settings.Emulation.DisplayConfig.SupportedScreenpadHardwareId) ? _settings.Emulation.DisplayConfig.SupportedScreenpadHardwareId : SupportedScreenpadHardwareId;

        private void WindowsServicesRegistryUpdated(object sender, EventArgs e)
        {
            UpdateRegistryMonitorsAndEvaluateSetup();
        }

        /// <summary>
        /// Rescans in a fixed order: monitors first, then the hardware ids that
        /// GetCompatibleMonitor reads.
        /// </summary>
        private void UpdateRegistryMonitorsAndEvaluateSetup()
        {
            SetupSubKeyMonitors(_registryHelper.GetAllSubkeysNamesForTobii());
            EvaluateDuoScreenSetup();
            // Raises the event only when the match result disagrees with the cached IsActive
            // state: no monitor found while cached active, or a monitor found while cached
            // inactive. This check uses the registry ids directly, without the license or
            // emulation checks of GetMonitorInstanceId.
            if (string.IsNullOrEmpty(GetCompatibleMonitor()) == _duoScreenIsActive)
            {
                NotifyScreenpadConfigChanged();
            }
        }

        private void SetupSubKeyMonitors(IReadOnlyList<string> keys)
        {
            lock (_monitorLock)
            {
                // A null or empty list returns without removing any existing monitors.
                if (keys.IsNullOrEmpty())
                {
                    return;
                }
                foreach (var key in keys)
                {
                    // Skips services already watched and those without a PlatformSettings key, so
                    // each key gets at most one monitor.
                    if (_registryMonitors.ContainsKey(key) || !PlatformSubKeyExists(key))
                    {
                        continue;
                    }
                    var monitor = _registryMonitorFactory.CreateRegistryMonitor(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default),
                                                                                RegistryWindowsServices + "\\" + key + "\\" + PlatformSettingsSubKey, true);
                    // Per-service monitors share the root handler, so a change inside any
                    // PlatformSettings key triggers a full rescan.
                    monitor.RegistryUpdated += WindowsServicesRegistryUpdated;
                    _registryMonitors.Add(key, monitor);
                }

                // Lazy query of monitors whose service no longer appears in keys; it is enumerated
                // twice below.
                var removedMonitors = _registryMonitors.Where(it => keys.All(k => k != it.Key));
                foreach (var entry in removedMonitors)
                {
                    entry.Value.RegistryUpdated -= WindowsServicesRegistryUpdated;
                    // Unsubscribing before disposing stops a disposed monitor from triggering
                    // rescans.
                    entry.Value.Dispose();
                }
                // ToList materialises the keys first, because removing entries while the lazy
                // query still enumerates the dictionary would throw.
                foreach (var removedKey in removedMonitors.Select(k => k.Key).ToList())
                {
                    _registryMonitors.Remove(removedKey);
                }
            }
        }

        private bool PlatformSubKeyExists(string root)
        {
            return _registryHelper.HasSubKey(root + "\\" + PlatformSettingsSubKey);
        }

        private void EvaluateDuoScreenSetup()
        {
            var subKeys = _registryHelper.GetAllSubkeysNamesForTobii();
            // On a null or empty list the previously stored ids are kept unchanged.
            if (subKeys.IsNullOrEmpty())
            {
                return;
            }
            var hardwareIds = new List<string>();
            foreach (var key in subKeys)
            {
                if (!PlatformSubKeyExists(key))
                {
                    continue;
                }
                var values = _registryHelper.ReadAllStringKeys(RegistryWindowsServices + "\\" + key + "\\" + PlatformSettingsSubKey, string.Empty);
                foreach (var entry in values)
                {
                    if (entry.Key == DuoScreenString)
                    {
                        // A value such as "MONITOR\AAAA MONITOR\BBBB" yields two ids; repeated
                        // spaces produce empty entries, which matching later skips.
                        hardwareIds.AddRange(entry.Value.Split(' '));
                    }
                }
            }
            // The list is built outside the lock and swapped in afterwards, so the lock is held
            // only briefly.
            lock (_duoScreensHarwareIds)
            {
                _duoScreensHarwareIds.Clear();
                _duoScreensHarwareIds.AddRange(hardwareIds);
            }
        }

        private string GetCompatibleMonitor()
        {
            var activeScreens = _getDisplayConfigurationStrategy.GetActiveMonitors();
            List<string> duoScreensHardwareIds;
            lock (_duoScreensHarwareIds)
            {
                // Copies the ids under the lock so matching can iterate without holding it while a
                // rescan replaces the list.
                duoScreensHardwareIds = _duoScreensHarwareIds.ToList();
            }

            foreach (var displayId in duoScreensHardwareIds)
            {
                // Active monitors are identified by DISPLAY ids, so MONITOR\AAAA becomes the
                // prefix DISPLAY\AAAA; ids lacking the MONITOR prefix are used unchanged.
                var monitorInstanceIdPattern = displayId.Replace(HardwareIdPrefix, "DISPLAY\\");

                // Prefix match; the first id in registry order that has a matching active monitor
                // wins, and empty patterns never match.
                var monitorInstanceId = activeScreens.FirstOrDefault(x => !string.IsNullOrEmpty(monitorInstanceIdPattern) && x.StartsWith(monitorInstanceIdPattern))
                        ?? string.Empty;
                if (!string.IsNullOrEmpty(monitorInstanceId))
                {
                    return monitorInstanceId;
                }
            }
            // Reached when no id matches, including when no ids were read at all.
            this.LogInfo($"No compatible monitors were found amongst the active displays: {string.Join(", ", activeScreens)}");

            return String.Empty;
        }

        private string GetCompatibleEmulatedMonitor()
        {
            var activeScreens = _getDisplayConfigurationStrategy.GetActiveMonitors();

            // Rejects ids that cannot form a usable pattern: MONITOR\AB, for example, is 10
            // characters, below the 12 required.
            if (string.IsNullOrEmpty(EmulatedDisplayHardwareId) || !EmulatedDisplayHardwareId.StartsWith(HardwareIdPrefix) || EmulatedDisplayHardwareId.Length < _minHardwareIdLength)
            {
                this.LogInfo($"Screenpad hardware id {EmulatedDisplayHardwareId ?? "empty"} can not be used to get monitor instance id. Expected hardware id on format MONITOR\\XXXX where XXXX can be any combination of digits and numbers with at least 4 characters");
                return string.Empty;
            }
            var monitorInstanceIdPattern = EmulatedDisplayHardwareId.Replace(HardwareIdPrefix, "DISPLAY\\");
            // Unlike the registry path, this matches the pattern anywhere in the monitor id, not
            // only at its start.
            return activeScreens.FirstOrDefault(x => x.Contains(monitorInstanceIdPattern)) ?? string.Empty;
        }

        public event EventHandler ScreenpadConfigChanged;
        public string GetMonitorInstanceId()
        {
            // Checks run in order: license, then presence of active monitors, then emulation or a
            // fresh registry scan; each failure yields an empty string.
            if (!_screenPadIsSupported)
            {
                return string.Empty;
            }
            var activeScreens = _getDisplayConfigurationStrategy.GetActiveMonitors();
            if (activeScreens == null || activeScreens.Count == 0)
            {
                return string.Empty;
            }
            if (_settings.EmulationEnabled)
            {
                return GetCompatibleEmulatedMonitor();
            }
            // Re-reads the registry on each call, so the result does not depend on a registry
            // monitor having fired.
            EvaluateDuoScreenSetup();
            return GetCompatibleMonitor();
        }

        public bool IsActive()
        {
            // Stores the result so that UpdateRegistryMonitorsAndEvaluateSetup can tell when a
            // later rescan changes it.
            _duoScreenIsActive = _screenPadIsSupported && !string.IsNullOrEmpty(GetMonitorInstanceId());
            return _duoScreenIsActive;
        }

        /// <summary>
        /// Read from settings on every access, not cached.
        /// </summary>
        public bool SupportsSimulatedDimming => _settings.Presence.DimScreen.AllowSimulatedScreenpadDimming;
        
        public float SimulatedDimmingMaximumOpacity => _settings.Presence.DimScreen.SimulatedScreenpadDimmingMaximumOpacity;
    }
}
