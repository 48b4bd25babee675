/*
 * Polls Stream Engine for local device URLs and raises DeviceListChanged for each URL that appears
 * or disappears. The constructor initialises the native API with a managed log callback. Start
 * arms a one-shot timer that fires at once and re-arms itself one second after each check, and
 * Stop disposes that timer. Reset only sets a flag: the next check reports every known device as
 * removed and forgets it, so a later check reports it as added again. Native log lines reach the
 * logger unless a static flag has suspended them.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Tobii.Experience.Logging.Abstractions;
    using Tobii.StreamEngine;
    using static Tobii.StreamEngine.Interop;

    public class LowLevelDeviceManager : ILowLevelDeviceManager, IDisposable
    {
        /// <summary>
        /// Static, so suspension is shared by every instance and can be read from the static native
        /// log callback.
        /// </summary>
        private static bool suspendLogging = false;

        private readonly IntPtr[] _devices = new IntPtr[0];

        private readonly AtomicBoolean _running = new AtomicBoolean(false);
        private readonly IntPtr _api;
        /// <summary>
        /// Kept in a field so the callback handed to Init stays reachable while this instance
        /// lives.
        /// </summary>
        private readonly tobii_custom_log_t _logFunction;
        private readonly TimeSpan _devicesCheckDueTime = TimeSpan.FromSeconds(1);
        /// <summary>
        /// URLs reported as present so far. Only the timer callback reads or changes this list.
        /// </summary>
        private readonly List<String> _detectedDevices = new List<string>();

        /// <summary>
        /// Volatile because Reset writes it on the caller's thread while the timer thread reads and
        /// clears it.
        /// </summary>
        private volatile bool _reset;
        private Timer _devicesCheckTimer;

        public LowLevelDeviceManager(IStreamEngineEyeTrackerFactory streamEngineEyeTrackerFactory)
        {
            _logFunction = new tobii_custom_log_t { log_func = StreamEngineLogCallback };
            _api = streamEngineEyeTrackerFactory.Init(_logFunction);
        }

        public event EventHandler<DeviceListChangedEventArgs> DeviceListChanged;


        public bool Start()
        {
            if (_running.CompareAndSet(true, false))
            {
                return false;
            }

            _reset = false;
            // A due time of zero runs the first check at once on a thread-pool thread. The
            // infinite period keeps the timer one-shot until CheckDevicesTimer re-arms it.
            this._devicesCheckTimer = new Timer(CheckDevicesTimer, null, TimeSpan.Zero, Timeout.InfiniteTimeSpan);

            return true;
        }

        private void CheckDevicesTimer(object state)
        {
            this.ProcessCallbacks();
            try
            {
                // Re-arming only after the check finishes keeps checks from overlapping and spaces
                // them one second apart.
                _devicesCheckTimer.Change(_devicesCheckDueTime, Timeout.InfiniteTimeSpan);
            }
            catch (ObjectDisposedException)
            {
                // Stop disposed the timer during this check; it is not re-armed.
            }
        }

        public bool Stop()
        {
            if (!_running.CompareAndSet(false, true))
            {
                return false;
            }

            this.LogDebug("Terminating process callbacks thread");
            // A check already in progress still completes; its re-arm then hits the disposed timer
            // and the exception is swallowed.
            _devicesCheckTimer.Dispose();
            return true;
        }

        public void Reset()
        {
            // Takes effect on the next timer tick.
            _reset = true;
        }

        private void SuspendLogging()
        {
            if (suspendLogging)
            {
                return;
            }

            this.LogInfo("Stream Engine logs suspended from this point due to cascade errors");
            suspendLogging = true;
        }

        private void EnableLogging()
        {
            if (!suspendLogging)
            {
                return;
            }

            this.LogInfo("Stream Engine logs enabled from this point");
            suspendLogging = false;
        }

        private void SuspendLoggingAndSleep(int timeoutMilliseconds = 500)
        {
            this.SuspendLogging();
            Thread.Sleep(timeoutMilliseconds);
        }

        private void ProcessCallbacks()
        {
            CheckDevices();
            // Any suspension of native logging ends after each check.
            this.EnableLogging();
        }

        private void CheckDevices()
        {
            // On reset, every known URL is reported as Removed and the list is emptied.
            // Enumeration is skipped on this tick, so devices still present come back as Added one
            // second later.
            if (_reset)
            {
                this.LogInfo("Cleans set of devices.");
                // Loops over a copy because the list shrinks inside the loop.
                foreach (string deviceUrl in _detectedDevices.ToArray())
                {
                    _detectedDevices.Remove(deviceUrl);
                    DeviceListChangedInternal(deviceUrl, DeviceListChangeType.Removed);
                }
                _detectedDevices.Clear();
                _reset = false;
                return;
            }

            // If enumeration fails, the list stays as it was and no events are raised.
            if (tobii_enumerate_local_device_urls(this._api, out var deviceUrls) == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                // Example: known {A, B} and enumerated {B, C} give Added for C, then Removed for
                // A. All additions are raised before any removal.
                var addedDevices = deviceUrls.Where(url => !_detectedDevices.Contains(url)).ToList();
                var removedDevices = _detectedDevices.Where(url => !deviceUrls.Contains(url)).ToList();

                foreach (string deviceUrl in addedDevices)
                {
                    _detectedDevices.Add(deviceUrl);
                    DeviceListChangedInternal(deviceUrl, DeviceListChangeType.Added);
                }

                foreach (string deviceUrl in removedDevices)
                {
                    _detectedDevices.Remove(deviceUrl);
                    DeviceListChangedInternal(deviceUrl, DeviceListChangeType.Removed);
                }
            }
        }

        private void DeviceListChangedInternal(string url, DeviceListChangeType type)
        {
            // This text is used only in the debug log line; any value outside the three named ones
            // is logged as NoOp.
            var changeType = type == DeviceListChangeType.Added
                                 ? "Added"
                                 : (type == DeviceListChangeType.Removed
                                        ? "Removed"
                                        : (type == DeviceListChangeType.Changed
                                               ? "Changed"
                                               : "NoOp"));

            this.LogDebug($"Device {url} was {changeType}.");
            // Handlers run synchronously on the timer thread, one event per URL.
            this.DeviceListChanged?.Invoke(this, new DeviceListChangedEventArgs(url, type));
        }

        /// <summary>
        /// Errors and warnings are logged as warnings and info as info. Other levels are dropped,
        /// and so is everything while logging is suspended.
        /// </summary>
        private static void StreamEngineLogCallback(IntPtr logcontext, tobii_log_level_t level, string text)
        {
            if (suspendLogging) return;

            switch (level)
            {
                case tobii_log_level_t.TOBII_LOG_LEVEL_ERROR:
                case tobii_log_level_t.TOBII_LOG_LEVEL_WARN:
                    {
                        typeof(LowLevelDeviceManager).LogWarning($"Stream Engine native: [{level}] {text}");

                        break;
                    }

                case tobii_log_level_t.TOBII_LOG_LEVEL_INFO:
                    {
                        typeof(LowLevelDeviceManager).LogInfo($"Stream Engine native: [{level}] {text}");

                        break;
                    }
            }
        }

        #region IDisposable Support

        private bool _disposedValue = false;

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only the first call acts, stopping polling when disposing is true; later calls return at
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposedValue)
            {
                return;
            }

            if (disposing)
            {
                this.Stop();
            }

            _disposedValue = true;
        }

        #endregion
    }
}
