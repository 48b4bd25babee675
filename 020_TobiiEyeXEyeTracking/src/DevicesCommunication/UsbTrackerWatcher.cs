/*
 * Tracks whether a supported USB tracker is attached by listening for WMI device arrival and
 * removal events, instead of polling on a timer. Start does an initial check and starts the
 * watcher. Each event delivery re-checks USB hardware IDs against the supported device strings and
 * sets TrackerConnected. Unlike the poller, the setter raises TrackerFound or TrackerRemoved on
 * every refresh, even when the value is unchanged, and no simulator process is checked. Stop waits
 * up to one second for a running handler before disposing the watcher.
 */
using System;
using System.Linq;

using System.Management;
using Tobii.EyeX.Common.Usb;

using threading = System.Threading;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    /// <summary>
    /// Watches device change events and refreshes the tracker connection state
    /// whenever a device is added or removed.
    /// </summary>
    public sealed class UsbTrackerWatcher : IUsbTrackerFinder
    {
        readonly object _watcherLock = new object();

        /// <summary>
        /// Initially set, one per instance, so Stop waits only while an event handler is running.
        /// </summary>
        readonly threading.AutoResetEvent _watcherResetEvent = new threading.AutoResetEvent(true);

        /// <summary>
        /// Written on the WMI event thread and read from callers' threads; volatile makes each read
        /// see the latest write.
        /// </summary>
        private volatile bool _connected;
        private ManagementEventWatcher _watcher;

        private bool _disposed;

        public event EventHandler TrackerFound;
        public event EventHandler TrackerRemoved;

        public bool TrackerConnected
        {
            get
            {
                // Returns the cached value; no poll runs here, unlike the getter in
                // UsbTrackerPoller.
                return _connected;
            }
            private set
            {
                _connected = value;
                this.LogInfo("UsbTrackerWatcher.TrackerConnected = " + this._connected);

                RaiseEvent(value);
            }
        }


        private void RaiseEvent(bool value)
        {
            if (value)
                this.TrackerFound.RaiseSafe(this, EventArgs.Empty);
            else
                this.TrackerRemoved.RaiseSafe(this, EventArgs.Empty);
        }

        public void Start()
        {
            // This first refresh already raises TrackerFound or TrackerRemoved, so subscribers
            // learn the initial state when Start is called.
            Refresh();
            lock (_watcherLock)
            {
                if (null == _watcher)
                {
                    _watcher = new ManagementEventWatcher();
                    // In Win32_DeviceChangeEvent, EventType 2 is device arrival and 3 is device
                    // removal.
                    var query =
                        new WqlEventQuery(
                            "SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 or EventType = 3");
                    // Events within one second are grouped into one delivery, so a burst of plug
                    // changes leads to fewer refreshes.
                    query.GroupWithinInterval = new TimeSpan(0, 0, 0, 1);
                    _watcher.Query = query;
                    _watcher.EventArrived += WatcherOnEventArrived;
                }
                _watcher.Start();
            }
        }

        private void WatcherOnEventArrived(object sender, EventArrivedEventArgs eventArrivedEventArgs)
        {
            try
            {
                _watcherResetEvent.Reset();
                // Once Dispose has set the flag, late events skip the device check.
                if (!_disposed)
                {
                    Refresh();
                }
            }
            catch (Exception e)
            {
                this.LogError("Error in WatcherOnEventArrived", e);
            }
            finally
            {
                _watcherResetEvent.Set();
            }
        }

        public void Stop()
        {
            lock (_watcherLock)
            {
                if (_watcher != null)
                {
                    _watcher.Stop();
                    // A successful wait consumes the auto-reset signal, so it is set again to
                    // leave the event signaled for the next Stop. On timeout the watcher is
                    // disposed anyway.
                    if (_watcherResetEvent.WaitOne(1000))
                    {
                        _watcherResetEvent.Set();
                    }
                    _watcher.Dispose();
                    _watcher = null;
                }
            }
        }

        public void RefreshState()
        {
            this.LogInfo("UsbTrackerWatcher.RefreshState TrackerConnected = " + this.TrackerConnected);
            // Raises the event for the cached value even when it did not change.
            RaiseEvent(this.TrackerConnected);
        }

        public void Dispose()
        {
            _disposed = true;
            this.Stop();
        }

        void Refresh()
        {
            this.TrackerConnected = PollDevices();
        }

        /// <summary>
        /// Only USB hardware IDs are checked here, with no simulator process fallback.
        /// </summary>
        static bool PollDevices()
        {

            var dev = UsbHelper.EnumerateUsbDevicesHardwareIds().Any(dev1 => UsbDeviceConstants.SupportedDevices.Any(dev1.Contains));
            if (dev)
            {
                return true;
            }

            return false;
        }
    }
}
