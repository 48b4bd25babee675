/*
 * Keeps a snapshot of installed feature licenses and raises LicensesUpdated when licenses appear
 * or disappear. A non-recursive monitor on the machine's Services key triggers a rescan of its
 * subkeys. Each subkey with a Featurelicense child gets its own recursive monitor, and monitors
 * for subkeys that vanished are disposed. Every notification ends in CheckLicences, which rereads
 * all licenses and compares their keys with the snapshot. An optional emulation setting can make
 * HasLicense report every license as present, and toggling it also raises LicensesUpdated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Win32;
using Tobii.EyeX.Interaction.Core.Settings;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class FeatureLicenseProvider : DisposableBase, IFeatureLicenseProvider
    {
        public event EventHandler<EventArgs> LicensesUpdated;

        private readonly IRegistryHelper _registryHelper;
        private readonly IRegistryMonitorFactory _registryMonitorFactory;
        private readonly IExtendedSettings _extendedSettings;
        private readonly IRegistryMonitor _rootRegistryMonitor;
        private readonly ILicenseInfoProvider _licenseInfoProvider;

        /// <summary>
        /// Guards _registryMonitors during the add and remove passes.
        /// </summary>
        private readonly object _monitorLock = new object();
        /// <summary>
        /// Keyed by Services subkey name; holds only subkeys that had a Featurelicense child when
        /// they were scanned.
        /// </summary>
        private readonly Dictionary<string, IRegistryMonitor> _registryMonitors = new Dictionary<string, IRegistryMonitor>();

        /// <summary>
        /// Last license snapshot, keyed by license id. It is replaced as a whole and never mutated.
        /// </summary>
        private ReadOnlyDictionary<string, string> _allLicenses;

        public FeatureLicenseProvider(IRegistryHelper registryHelper, IRegistryMonitorFactory registryMonitorFactory, ILicenseInfoProvider licenseInfoProvider, IExtendedSettings extendedSettings = null)
        {
            var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            _rootRegistryMonitor = registryMonitorFactory.CreateRegistryMonitor(key , @"SYSTEM\CurrentControlSet\Services", false);
            _rootRegistryMonitor.RegistryUpdated += RootRegistryMonitorRegistryUpdated;

            _registryHelper = registryHelper;
            _registryHelper.SetBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            _registryMonitorFactory = registryMonitorFactory;
            _extendedSettings = extendedSettings;
            _licenseInfoProvider = licenseInfoProvider;

            //Make sure to read all that we can in the constructor since future IO messages wint tell us if purchases have already been made and installed.
            _registryHelper.Subkey = @"SYSTEM\CurrentControlSet\Services";
            // The snapshot is taken before the first diff, so startup raises no LicensesUpdated
            // for licenses that are already present.
            _allLicenses = _licenseInfoProvider.ReadAllLicenses();
            UpdateLicensesBasedOnRegistryKeys();

            // With no extended settings, emulation is skipped entirely.
            _extendedSettings?.RegisterForChangeOf(s => s.Emulation.Licenses.HasAllFeatureLicenses, () => LicensesUpdated?.Invoke(this, EventArgs.Empty));
        }

        private void RootRegistryMonitorRegistryUpdated(object sender, EventArgs e)
        {
            UpdateLicensesBasedOnRegistryKeys();
        }

        /// <summary>
        /// Monitors are reconciled before the diff so that newly appeared license subkeys are
        /// watched for later changes too.
        /// </summary>
        private void UpdateLicensesBasedOnRegistryKeys()
        {
            var subkeys = _registryHelper.GetAllSubkeysNamesForTobii();
            SetupSubKeyMonitors(subkeys);
            CheckLicences();
        }

        private void SetupSubKeyMonitors(IReadOnlyList<string> keys)
        {
            lock (_monitorLock)
            {
                //SetupNewKeys
                foreach (var subkey in keys)
                {
                    // Subkeys already monitored are skipped, so a rescan never creates duplicate
                    // monitors. Subkeys without a Featurelicense child are checked again on each
                    // rescan.
                    if (!_registryMonitors.ContainsKey(subkey))
                    {
                        if (FeatureLicenseSubKeyExists(subkey))
                        {
                            var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                            var registryMonitor = _registryMonitorFactory.CreateRegistryMonitor(key, @"SYSTEM\CurrentControlSet\Services\" + subkey + @"\Featurelicense", true);
                            registryMonitor.RegistryUpdated += RegistryMonitor_RegistryUpdated;
                            _registryMonitors.Add(subkey, registryMonitor);
                        }
                    }
                }

                //Clean up removed subkeys
                var monitorsToRemove = _registryMonitors.Where(it => keys.All(k => k != it.Key)).ToDictionary(c => c.Key, c => c.Value);
                // Removals are first collected into a copy so the dictionary is not modified while
                // it is enumerated. Each dropped monitor is unsubscribed before it is disposed.
                foreach (var monitor in monitorsToRemove)
                {
                    monitor.Value.RegistryUpdated -= RegistryMonitor_RegistryUpdated;
                    monitor.Value.Dispose();
                }
                foreach (var monitor in monitorsToRemove.Select(k => k.Key).ToList())
                {
                    _registryMonitors.Remove(monitor);
                }
            }
        }

        private bool FeatureLicenseSubKeyExists(string root)
        {
            return _registryHelper.HasSubKey(root + @"\Featurelicense");
        }

        private void RegistryMonitor_RegistryUpdated(object sender, EventArgs e)
        {
            CheckLicences();
        }

        private void CheckLicences()
        {
            //Check diff
            var updatedLicenses = _licenseInfoProvider.ReadAllLicenses();
            // Only keys are compared. Old {A, B} and new {B, C} give 1 added and 1 removed and
            // raise the event, while a changed value under an unchanged key raises nothing.
            var keysAdded = updatedLicenses.Count(l => !_allLicenses.Keys.Contains(l.Key));
            var keysRemoved = _allLicenses.Count(l => !updatedLicenses.Keys.Contains(l.Key));

            if (keysRemoved > 0 || keysAdded > 0)
            {
                this.LogInfo($@"Feature licenses updated in the registry. {keysAdded} new keys, {keysRemoved} removed keys.");
                _allLicenses = updatedLicenses;
                LicensesUpdated?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool HasLicense(string licenseId)
        {
            // Emulation takes precedence over the snapshot. Without settings, the lookup goes
            // straight to the dictionary.
            if (_extendedSettings?.Emulation.Licenses.HasAllFeatureLicenses ?? false)
            {
                return true;
            }

            return _allLicenses.ContainsKey(licenseId);
        }

        protected override void DisposeManagedResources()
        {
            _rootRegistryMonitor.RegistryUpdated -= RootRegistryMonitorRegistryUpdated;
            _rootRegistryMonitor.Dispose();
            base.DisposeManagedResources();
        }
    }
}
