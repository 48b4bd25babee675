/*
 * Tracks whether a supported eye tracker is present by polling USB hardware ids and, failing that,
 * looking for running ETSimulator processes. Start polls once and then subscribes to WMI
 * Win32_DeviceChangeEvent notifications for arrivals and removals (EventType 2 and 3), polling
 * again on each one. Every poll assigns TrackerConnected, which logs and raises TrackerFound or
 * TrackerRemoved even when the value has not changed. Stop and Dispose tear the watcher down under
 * a lock, waiting up to one second for a poll already in progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.EyeTracking
{
    public sealed class UsbTrackerWatcher : IUsbTrackerFinder
    {
        /// <summary>
        /// Each entry is matched as a substring of a hardware id, so a vendor-only entry such as
        /// "VID_2104" accepts any product from that vendor, while the VID&amp;PID entries require
        /// that exact pair.
        /// </summary>
        public static readonly List<string> SupportedDevices = new List<string> { "VID_2104", "VID_0525", "VID_1038&PID_1501", "VID_1038&PID_1502", "VID_1038&PID_1503", "VID_0BDA&PID_58C2"};
        /// <summary>
        /// Each instance has its own event. Stop waits on it so that a Refresh
        /// already in progress can finish before the watcher is disposed.
        /// </summary>
        private readonly AutoResetEvent _watcherResetEvent = new AutoResetEvent(true);
        /// <summary>
        /// Volatile because WMI callback threads write it while other threads read it through
        /// TrackerConnected.
        /// </summary>
        private volatile bool _connected;
        private readonly object _watcherLock = new object();
        private ManagementEventWatcher _watcher;
        private bool _disposed;

        public event EventHandler TrackerFound;
        public event EventHandler TrackerRemoved;

        /// <summary>
        /// The setter raises an event on every assignment, not only when the value changes.
        /// </summary>
        public bool TrackerConnected { get { return _connected; } private set { _connected = value; this.LogInfo("UsbTrackerWatcher.TrackerConnected = " + _connected); RaiseEvent(value); } }

        private void RaiseEvent(bool value)
        {
            if (value)
            {
                TrackerFound.RaiseSafe(this, EventArgs.Empty);
            }
            else
            {
                TrackerRemoved.RaiseSafe(this, EventArgs.Empty);
            }
        }

        public void Start()
        {
            Refresh();
            lock (_watcherLock)
            {
                if (_watcher == null)
                {
                    _watcher = new ManagementEventWatcher();
                    var query = new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 or EventType = 3");
                    // Events arriving within one second are grouped into a single delivery, so a
                    // burst of changes from one plug-in triggers one refresh.
                    query.GroupWithinInterval = new TimeSpan(0, 0, 0, 1);
                    _watcher.Query = query;
                    _watcher.EventArrived += WatcherOnEventArrived;
                }
                // Calling Start again after Stop creates a new watcher, because the field is
                // recreated only when it is null.
                _watcher.Start();
            }
        }

        private void WatcherOnEventArrived(object sender, EventArrivedEventArgs eventArrivedEventArgs)
        {
            try
            {
                // Reset marks a refresh as in progress, and the finally block signals completion
                // even when polling throws.
                _watcherResetEvent.Reset();
                if (!_disposed)
                {
                    Refresh();
                }
            }
            catch (Exception ex)
            {
                this.LogError("Error in WatcherOnEventArrived", ex);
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
                    // Waits up to 1000 ms for an in-flight handler; because the event auto-resets,
                    // the successful wait consumes the signal, so Set restores it, and on timeout
                    // the watcher is disposed anyway.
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
            this.LogInfo("UsbTrackerWatcher.RefreshState TrackerConnected = " + TrackerConnected);
            // Re-announces the last polled state without polling again, for example for
            // subscribers that attach late.
            RaiseEvent(TrackerConnected);
        }

        public void Dispose()
        {
            // The flag is set before Stop so that a handler arriving during teardown skips its
            // refresh.
            _disposed = true;
            Stop();
        }

        void Refresh()
        {
            TrackerConnected = PollDevices();
        }

        static bool PollDevices()
        {
            bool connected;
            // Connected when any hardware id contains any supported entry.
            if (UsbHelper.EnumerateUsbDevicesHardwareIds().Any(dev => SupportedDevices.Any(dev.Contains)))
            {
                connected = true;
            }
            else
            {
                // Simulator fallback: the Process objects are disposed once they have been
                // counted.
                Process[] processlist = Process.GetProcessesByName("ETSimulator");
                connected = processlist.Length > 0;
                foreach (var process in processlist)
                {
                    process.Dispose();
                }
            }

            return connected;
        }
    }
}
