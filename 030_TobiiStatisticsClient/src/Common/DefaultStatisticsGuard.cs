/*
 * Keeps a per-user consent flag for statistics in step with a string registry value under the
 * current user's hive. The constructor reads the value once, writes False when it is absent or
 * unreadable, then starts a WMI watcher for changes to that same value. Changes from either side
 * meet in the CanRecordAndTransmitStatistics setter, which writes the registry and raises the
 * change event only when the flag actually flips.
 */
using System;
using System.Management;
using System.Security.Principal;
using Microsoft.Win32;

namespace Tobii.Statistics.Client.Common
{
    public class DefaultStatisticsGuard : IStatisticsGuard
    {
        private const string CurrentUserHive = "HKEY_CURRENT_USER";
        private const string KeyPath = @"SOFTWARE\Tobii\EyeX";

        private bool _canRecordAndTransmitStatistics;
        private string valueName = "TransmitUsageData";

        public DefaultStatisticsGuard()
        {
            var registryValue = TryGetRegistryValue();
            // A missing or non-boolean value is overwritten with False, while the field keeps its
            // default false, so no change event is raised at startup.
            if (!registryValue.HasValue)
            {
                SetRegistryValue(false);
            }
            else
            {
                _canRecordAndTransmitStatistics = registryValue.Value;
            }
            SubscribeToRegistryChanges();
        }

        private string GetHiveAndKeyPath
        {
            get { return CurrentUserHive + @"\" + KeyPath; }
        }

        public bool CanRecordAndTransmitStatistics
        {
            get { return _canRecordAndTransmitStatistics; }
            set
            {
                // The early return also ends the round trip where the registry write below fires
                // the watcher, whose handler then sets the same value again.
                if (_canRecordAndTransmitStatistics == value) return;
                _canRecordAndTransmitStatistics = value;
                SetRegistryValue(_canRecordAndTransmitStatistics);
                if (CanRecordAndTransmitStatisticsChanged != null)
                {
                    CanRecordAndTransmitStatisticsChanged(this, new EventArgs());
                }
            }
        }

        public event EventHandler CanRecordAndTransmitStatisticsChanged;

        private void KeyValueChanged(object sender, EventArrivedEventArgs e)
        {
            var registryValue = TryGetRegistryValue();
            if (!registryValue.HasValue)
            {
                CanRecordAndTransmitStatistics = false;
                return;
            }
            CanRecordAndTransmitStatistics = registryValue.Value;
        }

        private bool? TryGetRegistryValue()
        {
            var o = Registry.GetValue(GetHiveAndKeyPath, valueName, null);
            if (o == null) return null;
            try
            {
                return Convert.ToBoolean(o);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void SetRegistryValue(bool value)
        {
            Registry.SetValue(GetHiveAndKeyPath, valueName, value ? "True" : "False", RegistryValueKind.String);
        }

        private void SubscribeToRegistryChanges()
        {
            var windowsIdentity = WindowsIdentity.GetCurrent();
            // WMI registry events cannot watch HKEY_CURRENT_USER, so the query targets the same
            // key under HKEY_USERS through the user's SID. Replace doubles every backslash because
            // WQL string literals treat it as an escape.
            var watcher = new ManagementEventWatcher(new WqlEventQuery(("SELECT * FROM RegistryValueChangeEvent WHERE Hive='HKEY_USERS' AND KeyPath='" + windowsIdentity.User.Value + @"\" + KeyPath + "' AND ValueName='" + valueName + "'").Replace(@"\", @"\\")));
            watcher.EventArrived += KeyValueChanged;
            watcher.Start();
        }
    }
}
