/*
 * Tracks whether a supported tracker is present by polling every two seconds on a single-shot
 * timer, which each tick re-arms after its poll. A poll counts as connected when any USB hardware
 * ID contains a supported device string, or failing that, when an ETSimulator process is running.
 * Ticks set TrackerConnected, which raises TrackerFound or TrackerRemoved only when the value
 * changes. Start and the property getter refresh the cached value directly, without events. Stop
 * waits on a reset event for a running tick before disposing the timer.
 */
using System;
using System.Linq;
using Tobii.EyeX.Common.Usb;
using Timer = System.Timers.Timer;
using System.Threading;

using diagnostics = System.Diagnostics;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    /// <summary>
    /// Polls the underlying device for status at a specified interval.
    /// </summary>
    public sealed class UsbTrackerPoller : IUsbTrackerFinder
    {
        /// <summary>
        /// Milliseconds from the end of one poll to the next, since the timer does not auto-reset.
        /// </summary>
        private const int ShortPollingInterval = 2000;

        readonly object _lock = new object();
        readonly object _timerLock = new object();
        
        /// <summary>
        /// Static, so every instance shares it. It is reset while a tick polls and set when the
        /// tick ends, which lets Stop wait for a running tick.
        /// </summary>
        static readonly AutoResetEvent _deviceStateEvent = new AutoResetEvent(true);

        private bool _connected;
        private Timer _timer;
        private bool _disposed;

        public event EventHandler TrackerFound;
        public event EventHandler TrackerRemoved;

        public bool TrackerConnected
        {
            // Every read runs a fresh synchronous poll and updates the cache without raising
            // events, so a later tick that finds the same value stays silent.
            get
            {
                lock (_lock)
                {
                    Refresh();
                    return _connected;
                }
            }
            private set
            {
                lock (_lock)
                {
                    // Only a real change raises an event, and the event is raised after the lock
                    // is released.
                    if (value == _connected) return;

                    _connected = value;
                }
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
            Refresh();
            lock (_timerLock)
            {
                if (_timer == null)
                {
                    _timer = new Timer();
                    _timer.AutoReset = false;
                    _timer.Elapsed += TimerOnElapsed;
                    _timer.Interval = ShortPollingInterval;
                }
                _timer.Start();
            }
        }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                _deviceStateEvent.Reset();
                this.TrackerConnected = PollDevices();
            }
            catch (Exception e)
            {
                this.LogError("Error in TimerOnElapsded", e);
            }
            finally
            {
                _deviceStateEvent.Set();
                lock (_timerLock)
                {
                    // _disposed keeps a tick that ends during or after Dispose from re-arming the
                    // timer.
                    if (!_disposed && _timer != null)
                    {
                        _timer.Start();
                    }
                }
            }
        }

        public void Stop()
        {
            lock (_timerLock)
            {
                if (_timer != null)
                {
                    // The wait below gives up after one second; the timer is then disposed whether
                    // or not a tick is still polling.
                    _timer.Stop();
                    // Wait for a while to ensure the timer has exited - e.g. it has done its work
                    _deviceStateEvent.WaitOne(1000);
                    _timer.Dispose();
                    _timer = null;
                }
            }
        }

        public void RefreshState()
        {
            // Reads TrackerConnected twice, so two polls run. The event reflects the second poll
            // and is raised even when nothing changed.
            this.LogInfo("usbTrackerFinder.RefreshState TrackerConnected = " + TrackerConnected);
            RaiseEvent(TrackerConnected);
        }

        public void Dispose()
        {
            _disposed = true;
            this.Stop();
        }

        void Refresh()
        {
            // Writes the field directly, skipping the setter's change event.
            _connected = PollDevices();
        }

        /// <summary>
        /// Public and static, so it works without an instance; the simulator process check runs
        /// only when no USB device matches.
        /// </summary>
        public static bool PollDevices()
        {
            bool result = false;

            var dev = UsbHelper.EnumerateUsbDevicesHardwareIds().Any(dev1 => UsbDeviceConstants.SupportedDevices.Any(dev1.Contains));
            if (dev)
            {
                result = true;
            }
            else
            {
                var etSimulatorProcesses = diagnostics.Process.GetProcessesByName("ETSimulator");
                result = etSimulatorProcesses.Length > 0;
            }
            return result;
        }
    }
}
