using System;
using Microsoft.Win32;

namespace Tobii.EyeX.Interaction.Foundation.PowerManagementNativeMethods
{
    /// <summary>
    /// Forwards the system's power mode changes (suspend, resume, power source status) until
    /// disposed.
    /// </summary>
    public sealed class PowerModeWatcher : IPowerModeWatcher, IDisposable
    {
        public event EventHandler<PowerModes> PowerModeChanged;

        public PowerModeWatcher()
        {
            SystemEvents.PowerModeChanged += OnPowerModeChanged;
        }

        public void Dispose()
        {
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            PowerModeChanged?.Invoke(this, e.Mode);
        }
    }
}
