/*
 * Exposes, as a MEF-exported IStatisticsGuard, whether usage statistics may be recorded and
 * transmitted. The constructor starts a registry monitor on a key for name and value changes. Each
 * notification rereads RegistryKeys.TransmitUsageData and raises CanTransmitStatisticsChanged only
 * if it differs from the cached flag.
 */
namespace Tobii.EyeX.Service.Extensions2
{
    using Common;
    using Common.Statistics;
    using Tobii.Service;
    using System;
    using System.ComponentModel.Composition;
    using RegistryChangeEventArgs = Tobii.Tech.NETCommon.Registry.RegistryChangeEventArgs;
    using RegistryChangeMonitor = Tobii.Tech.NETCommon.Registry.RegistryChangeMonitor;

    [Export(typeof(IStatisticsGuard))]
    public class StatisticsGuard : IStatisticsGuard, IDisposable
    {
        public event EventHandler CanRecordStatisticsChanged = delegate { };
        public event EventHandler CanTransmitStatisticsChanged;

        /// <summary>
        /// Starts false, so if the registry value is already true, the first notification under the
        /// key raises the event.
        /// </summary>
        private bool _canTransmit;
        private readonly RegistryChangeMonitor _registryChangeMonitor;

        public StatisticsGuard()
        {
            _registryChangeMonitor = new RegistryChangeMonitor("HKEY_LOCAL_MACHINE\\Software\\Tobii\\EyeX\\PerUser",
                RegistryChangeMonitor.REG_NOTIFY_CHANGE.NAME | RegistryChangeMonitor.REG_NOTIFY_CHANGE.LAST_SET);
            _registryChangeMonitor.Changed += RegistryChangeMonitor_Changed;
            _registryChangeMonitor.Start();
        }

        private void RegistryChangeMonitor_Changed(object sender, RegistryChangeEventArgs e)
        {
            var newCanTransmitData = RegistryKeys.TransmitUsageData;

            // Comparing with the cached flag keeps unrelated edits under the watched key from
            // raising the event.
            if (_canTransmit != newCanTransmitData)
            {
                _canTransmit = newCanTransmitData;
                OnCanTransmitChanged();
            }
        }

        public void Dispose()
        {
            _registryChangeMonitor.Stop();
            _registryChangeMonitor.Changed -= RegistryChangeMonitor_Changed;
            _registryChangeMonitor?.Dispose();
        }

        protected virtual void OnCanTransmitChanged()
        {
            CanTransmitStatisticsChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool CanRecordStatistics()
        {
            return true;
        }

        public bool CanTransmitStatistics()
        {
            // Reads the registry each call, not the cached flag.
            return RegistryKeys.TransmitUsageData;
        }
    }
}
