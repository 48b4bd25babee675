/*
 * Contract for a startable watcher that raises UsbDevicesChanged when attached USB devices change.
 */
using System;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public interface IUsbDeviceWatcher : IDisposable
    {
        event EventHandler UsbDevicesChanged;
        void Start();
        void Stop();
        void Refresh();
    }
}
