/*
 * Tracks whether the current user has accepted the installed EULA version and raises
 * EulaAcceptanceChanged when that answer flips. The constructor makes sure the EULA subkey exists,
 * attaches a recursive monitor to it and caches the first answer. Each monitor notification
 * rereads both version values and passes the result through the IsEulaAccepted setter, which
 * ignores unchanged values.
 */
using System;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Eula;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    public class EulaWatcher : DisposableBase, IEulaWatcher
    {
        public event EventHandler<bool> EulaAcceptanceChanged;

        private readonly IRegistryHelper   _registryHelper;
        private readonly IRegistryMonitor  _registryMonitor;

        private bool _isEulaAcceptedCached;

        public EulaWatcher(IRegistryHelper registryHelper, IRegistryMonitorFactory registryMonitorFactory)
        {
            _registryHelper = registryHelper;
            _registryHelper.SetBaseKey(RegistryHive.CurrentUser, RegistryView.Default);

            // Created here so the key exists before the monitor is attached.
            if (!registryHelper.HasSubKey(@"SOFTWARE\Tobii\EULA"))
            {
                registryHelper.CreateSubKey(@"SOFTWARE\Tobii\EULA");
            }
            var subKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
            _registryMonitor = registryMonitorFactory.CreateRegistryMonitor(subKey, @"SOFTWARE\Tobii\EULA", true);

            _registryMonitor.RegistryUpdated += RegistryUpdated;

            // The answer is cached here; later reads of IsEulaAccepted never touch the registry.
            _isEulaAcceptedCached = GetEulaAcceptance();
            this.LogInfo($"EulaWatcher: Initial EULA acceptance - {_isEulaAcceptedCached}");
        }

        public bool IsEulaAccepted
        {
            get { return _isEulaAcceptedCached; }
            
            private set
            {
                // A repeated notification with the same answer produces no log line and no event.
                if (_isEulaAcceptedCached == value)
                {
                    return;
                }

                _isEulaAcceptedCached = value;
                this.LogInfo($"EulaWatcher:  EULA acceptance changed to - {_isEulaAcceptedCached}");

                // The event is raised after the cache is updated, so handlers that read
                // IsEulaAccepted see the new value.
                EulaAcceptanceChanged?.Invoke(this, _isEulaAcceptedCached);
            }
        }

        private void RegistryUpdated(object sender, EventArgs e)
        {
            var newIsEulaAccepted = GetEulaAcceptance();
            IsEulaAccepted = newIsEulaAccepted;
        }

        private bool GetEulaAcceptance()
        {
            // The base key and subkey are reset on every call because the helper's location is
            // mutable state.
            _registryHelper.SetBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
            _registryHelper.Subkey = @"SOFTWARE\Tobii\EULA";

            var installedEulaVersion = _registryHelper.ReadKey("InstalledEulaVersion");
            this.LogInfo($"EulaWatcher: Installed EULA - {installedEulaVersion}");

            var acceptedEulaVersion = _registryHelper.ReadKey("AcceptedEulaVersion");
            this.LogInfo($"EulaWatcher: Accepted EULA - {acceptedEulaVersion}");

            // Eula.IsEulaAccepted does the version comparison; its error messages are logged here
            // instead of being thrown.
            return Eula.IsEulaAccepted(installedEulaVersion, acceptedEulaVersion, (e, msg) => this.LogError($"EulaWatcher: {msg}"));
        }

        protected override void DisposeManagedResources()
        {
            _registryMonitor.RegistryUpdated -= RegistryUpdated;
            _registryHelper.Close();

            base.DisposeManagedResources();
        }
    }
}
