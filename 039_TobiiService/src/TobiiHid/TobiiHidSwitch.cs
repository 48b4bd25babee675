/*
 * Keeps the eye-tracker HID device's enabled state in step with the eye-tracking-enabled registry
 * setting. The constructor applies the current setting once and then starts a registry monitor,
 * whose change events apply the setting again. Dispose stops the monitor and then releases it.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Service.Util;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.Service.TobiiHid
{
    internal sealed class TobiiHidSwitch : IDisposable
    {
        private const string TobiiHidDriver = @"HID\EYETRACKER";

        private readonly IRegistryMonitor _registryMonitor;

        public TobiiHidSwitch(IRegistryMonitorFactory registryMonitorFactory)
        {
            _registryMonitor = registryMonitorFactory.CreateRegistryMonitor(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\Tobii\EyeX\PerUser", RegistryChangeMonitor.REG_NOTIFY_CHANGE.SUBKEY | RegistryChangeMonitor.REG_NOTIFY_CHANGE.LAST_SET);
            _registryMonitor.Changed += RegistryMonitor_Changed;

            // Applied before Start so the device already matches the setting even if no change
            // event ever fires.
            ToggleTobiiHidDevice(RegistryUtil.RegistryKeys.EyeTrackingEnabled);
            _registryMonitor.Start();
        }

        private void RegistryMonitor_Changed(object sender, RegistryChangeEventArgs e)
        {
            // The setting is read again on each event instead of taken from the event arguments.
            var enabled = RegistryUtil.RegistryKeys.EyeTrackingEnabled;
            this.LogInfo($"Tobii HID Switch - Eyetracking Enabled changed:{enabled}");
            ToggleTobiiHidDevice(enabled);
        }

        private void ToggleTobiiHidDevice(bool enable)
        {
            try
            {
                // The device name is uppercased first, so the driver substring match ignores case.
                var deviceToggled = DeviceStateSwitcher.ToggleDevice(n => n.ToUpperInvariant().Contains(TobiiHidDriver), enable);
                if (!deviceToggled)
                {
                    this.LogWarning("No device found matching filter.");
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so a failed toggle doesn't throw out of the constructor
                // or the change handler.
                this.LogError(ex.Message, ex);
            }
        }

        public void Dispose()
        {
            _registryMonitor.Stop();
            _registryMonitor.Dispose();
        }
    }
}
