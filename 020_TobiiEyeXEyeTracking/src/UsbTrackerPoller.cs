/*
 * Detects whether a supported eye tracker is attached by scanning USB hardware IDs for known
 * vendor and product substrings, falling back to checking for a running ETSimulator process. Start
 * takes a synchronous first reading without raising events, then polls again every 2000 ms on a
 * timer. Each timed poll goes through the private TrackerConnected setter, which raises
 * TrackerFound or TrackerRemoved only when the connected flag flips.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.EyeTracking
{
    public interface IUsbTrackerPoller : IDisposable
    {
        event EventHandler TrackerFound;
        event EventHandler TrackerRemoved;
        bool TrackerConnected { get; }
        void Start();
        void Stop();
    }

    public sealed class UsbTrackerPoller : IUsbTrackerPoller
    {
        private const int ShortPollingInterval = 2000;
        /// <summary>
        /// Entries are matched as ordinal substrings of the upper-cased hardware IDs, so they must
        /// be upper-case; an ID containing VID_1038&amp;PID_1502, for example, matches.
        /// </summary>
        public static readonly List<string> SupportedDevices = new List<string>() { "VID_2104", "VID_0525", "VID_1038&PID_1501", "VID_1038&PID_1502", "VID_1038&PID_1503" };

        private readonly object _lock = new object();
        private bool _connected;
        private Timer _timer;

        public event EventHandler TrackerFound;

        public event EventHandler TrackerRemoved;

        /// <summary>
        /// Reading this runs a full USB scan and raises TrackerFound or TrackerRemoved if the state
        /// changed.
        /// </summary>
        public bool TrackerConnected
        {
            get
            {

                TrackerConnected = PollDevices();
                lock (_lock)
                {
                    return _connected;
                }
            }
            private set
            {
                lock (_lock)
                {
                    if (value == _connected)
                    {
                        return;
                    }

                    // The flag is updated inside the lock, but the events are raised after leaving
                    // it, so handlers never run while _lock is held.
                    _connected = value;
                }

                if (value)
                {
                    TrackerFound.RaiseSafe(this, EventArgs.Empty);
                }
                else
                {
                    TrackerRemoved.RaiseSafe(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Starts polling the device. Poll rate is ShortPollingInterval = 2000 msec
        /// </summary>
        public void Start()
        {
            Refresh();
            if (_timer == null)
            {
                _timer = new Timer((obj) => { TrackerConnected = PollDevices(); });
            }
            // Calling Start again only re-reads the state and reschedules the existing timer.
            _timer.Change(ShortPollingInterval, ShortPollingInterval);
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Refresh()
        {
            // This writes the field directly, bypassing the setter, so the initial reading raises
            // neither event.
            _connected = PollDevices();
        }

        public static bool PollDevices()
        {
            bool detected;

            // Any stops at the first matching device and disposes the enumerator, which releases
            // the SetupAPI resources early.
            if (UsbHelper.EnumerateUsbDevicesHardwareIds().Any(dev => SupportedDevices.Any(dev.Contains)))
            {
                detected = true;
            }
            else
            {
                // This is checked only when no USB device matched, and each Process object is
                // disposed after counting.
                var simulators = Process.GetProcessesByName("ETSimulator");
                detected = simulators.Length > 0;
                foreach (var simulator in simulators)
                {
                    simulator.Dispose();
                }
            }            

            return detected;
        }
    }
}
