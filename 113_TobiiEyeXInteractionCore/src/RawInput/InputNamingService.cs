using System;
using System.Management;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Core.RawInput
{
    /// <summary>
    /// Watches input devices arriving in Windows and reports each arrival as a possible new touchpad; the touchpad
    /// service then looks for touchpads again and adds the ones it does not know yet.
    /// </summary>
    public sealed class InputNamingService : IDisposable
    {
        private const int DeviceArrival = 2;
        private readonly ManagementEventWatcher _watcher;

        public event EventHandler TouchpadAdded = delegate { };

        public InputNamingService()
        {
            try
            {
                _watcher = new ManagementEventWatcher(new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = " + DeviceArrival));
                _watcher.EventArrived += (sender, args) => TouchpadAdded(this, EventArgs.Empty);
                _watcher.Start();
            }
            catch (Exception e)
            {
                this.LogWarning("Device arrivals cannot be watched; touchpads are only looked for when the service runs", e);
                _watcher = null;
            }
        }

        public void Dispose()
        {
            _watcher?.Stop();
            _watcher?.Dispose();
        }
    }
}
