/*
 * Watches the OS for USB device arrival and removal through a WMI Win32_DeviceChangeEvent query
 * and raises UsbDevicesChanged. Start takes a snapshot of USB hardware IDs and begins watching.
 * Each WMI event replaces the snapshot and raises the event, while Refresh raises only when a
 * fresh enumeration differs from the snapshot. All state changes and event raising happen under
 * _lock, and _watcherResetEvent lets Stop wait for a handler that is already running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Management;
using System.Threading;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Usb;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IUsbDeviceWatcher))]
    public sealed class Win32UsbDeviceWatcher : IUsbDeviceWatcher
    {
        private ManagementEventWatcher _watcher;
        private readonly AutoResetEvent _watcherResetEvent = new AutoResetEvent(true);
        private readonly object _lock = new object();
        private bool _disposed;
        /// <summary>
        /// Hardware IDs seen last; null before Start and after Stop.
        /// </summary>
        private HashSet<string> _lastKnownDevices;

        public Win32UsbDeviceWatcher()
        {
        }

        public void Dispose()
        {
            // Set first so a WMI handler that still runs returns without raising; subscribers are
            // dropped after the watcher stops.
            _disposed = true;
            Stop();
            UsbDevicesChanged = null;
        }

        public void Start()
        {
            lock (_lock)
            {
                if (_watcher != null)
                {
                    return;
                }
                // The reset event starts signalled and is unsignalled only while the watcher runs
                // a handler, so Stop can wait for one in progress.
                _watcherResetEvent.Set();
                // Starting from an empty set means the RefreshDevices call raises
                // UsbDevicesChanged when at least one USB device is present, and stays quiet when
                // none is.
                _lastKnownDevices = new HashSet<string>();
                RefreshDevices();
                _watcher = new ManagementEventWatcher();
                // EventType 2 and 3 are device arrival and removal.
                var query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 or EventType = 3");
                // Groups events within one-second windows so a burst of changes arrives as fewer
                // notifications.
                query.GroupWithinInterval = new TimeSpan(0, 0, 0, 1);
                _watcher.Query = query;
                _watcher.EventArrived += WatcherOnEventArrived;
                _watcher.Start();
            }
        }

        private void WatcherOnEventArrived(object sender, EventArrivedEventArgs eventArrivedEventArgs)
        {
            lock (_lock)
            { 
                try
                {
                    _watcherResetEvent.Reset();
                    if (_disposed)
                        return;
                    // Replaces the snapshot without comparing, so every WMI event raises, even
                    // when the hardware ID set is unchanged.
                    _lastKnownDevices = new HashSet<string>(UsbHelper.EnumerateUsbDevicesHardwareIds());

                    this.LogInfo("Win32UsbDeviceWatcher.Change - Device change reported by OS - Raising event");
                    UsbDevicesChanged.RaiseSafe(this, new EventArgs());
                }
                catch (Exception e)
                {
                    // Exceptions from enumeration or subscribers are logged and not rethrown to
                    // the WMI event thread.
                    this.LogWarning("Exception occured when handling USB event: ", e);
                }
                finally
                {
                    _watcherResetEvent.Set();
                }
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                if (_watcher == null)
                {
                    return;
                }
                _watcher.Stop();
                // Waits at most 1 s for a running handler. A handler blocked on the same lock
                // has not reset the event yet, so the wait returns at once.
                _watcherResetEvent.WaitOne(1000);
                _watcher.Dispose();
                _watcher = null;
                _lastKnownDevices = null;
            }
        }

        public void Refresh()
        {
            lock (_lock)
            {
                RefreshDevices();
            }
        }

        private void RefreshDevices()
        {
            var currentDevices = new HashSet<string>(UsbHelper.EnumerateUsbDevicesHardwareIds());
            // Set comparison ignores order; a null snapshot never equals the current set, so a
            // Refresh after Stop always raises and stores a new snapshot.
            if (HashSet<string>.CreateSetComparer().Equals(currentDevices, _lastKnownDevices))
            {
                this.LogInfo("Win32UsbDeviceWatcher.Refresh - No device changes");
                return;
            }
            _lastKnownDevices = currentDevices;
            this.LogInfo("Win32UsbDeviceWatcher.Refresh - Device change detected - Raising event");
            UsbDevicesChanged.RaiseSafe(this, new EventArgs());
        }

        public event EventHandler UsbDevicesChanged;
    }
}
