/*
 * Tracks two service flags, exit and enabled, by reading a system configuration file each time a
 * file watcher reports a change, and raises an event only when a flag's value actually changes.
 * Start initializes the watcher, subscribes to its Changed event and runs one check at once. Stop
 * only unsubscribes, while disposal also disposes the watcher and the throttled invoker. Every
 * check runs under one lock, so a watcher event and a delayed retry cannot update the flags
 * together. A failed read schedules a retry five seconds later, and an unavailable watcher leads
 * to fallback values that are written back as a new configuration.
 */
using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Registry;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Service
{
    internal sealed class ExitWatcher : DisposableBase, IExitWatcher
    {
        /// <summary>
        /// Delay passed to the throttled invoker before a failed read is tried again.
        /// </summary>
        private readonly TimeSpan _delayedCheckTimeSpan = TimeSpan.FromSeconds(5);
        private readonly ISystemConfigurationHelper _systemConfigurationHelper;
        private readonly IPerUserSettingsHelper _perUserSettingsHelper;
        private readonly IEnvironment _environment;
        private readonly IFileWatcher _fileWatcher;
        private readonly ThrottledInvoker _throttledInvoker;
        private readonly object _lock;
        private bool _enabled;
        private bool _exit;

        public ExitWatcher(
            ISystemConfigurationHelper systemConfigurationHelper,
            IPerUserSettingsHelper perUserSettingsHelper,
            IEnvironment environment,
            IFileWatcher fileWatcher,
            ITimerFactory timerFactory)
        {
            _lock = new object();
            _throttledInvoker = new ThrottledInvoker(timerFactory);
            _systemConfigurationHelper = systemConfigurationHelper;
            _perUserSettingsHelper = perUserSettingsHelper;
            _environment = environment;
            _fileWatcher = fileWatcher;
        }

        ~ExitWatcher()
        {
            Dispose(false);
        }

        public bool Exit
        {
            get => _exit;
            // Setting the same value again raises no event. Checks set this inside the lock, so
            // ExitChanged handlers run while the lock is held.
            private set
            {
                if (value == _exit) return;
                _exit = value;
                ExitChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool Enabled
        {
            get => _enabled;
            private set
            {
                if (value == _enabled) return;
                _enabled = value;
                EnabledChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ExitChanged;

        public event EventHandler EnabledChanged;

        public void Start()
        {
            // Init runs before the first check, which reads the watcher's Available flag.
            _fileWatcher.Init();
            _fileWatcher.Changed += OnSystemConfigurationChanged;
            CheckSystemConfiguration();
        }

        public void Stop()
        {
            _fileWatcher.Changed -= OnSystemConfigurationChanged;
        }

        private void OnSystemConfigurationChanged(object sender, EventArgs args)
        {
            this.LogInfo("System configuration changed");
            CheckSystemConfiguration();
        }

        private void CheckSystemConfiguration()
        {
            lock (_lock)
            {
                if (_fileWatcher.Available)
                {
                    try
                    {
                        // When this returns false, both flags keep their previous values and no
                        // retry is scheduled.
                        if (_systemConfigurationHelper.GetSystemConfiguration(out var config))
                        {
                            this.LogInfo($"System configuration read, exit flag is set to: {config.SystemQuit}, enabled flag set to: {config.SystemEnabled}");
                            Exit = config.SystemQuit;
                            Enabled = config.SystemEnabled;
                        }
                        else
                        {
                            this.LogInfo("System configuration file not available");
                        }
                    }
                    catch (Exception e)
                    {
                        this.LogDebug("Failed to read system configuration file, reason: " + e.Message, e);
                        // Schedules another full check after five seconds; until a read succeeds,
                        // the flags keep their last values.
                        _throttledInvoker.Trigger(CheckSystemConfiguration, _delayedCheckTimeSpan);
                    }
                }
                else
                {
                    // A stored per-user setting takes priority; only a null result falls back to
                    // the device default. For example, null here with a device default of true
                    // gives Exit false and Enabled true.
                    var perUserEyeTrackingEnabled = _perUserSettingsHelper.GetPerUserBooleanSetting("EyeTrackingEnabled");
                    var eyeTrackingEnabled = perUserEyeTrackingEnabled ??
                                          _environment.GetDeviceDefaultEnabledConfiguration();

                    this.LogInfo(
                        $"System configuration file not available setting exit flag to false, enabled flag set to fallback value {eyeTrackingEnabled}");

                    Exit = false;
                    Enabled = eyeTrackingEnabled;

                    // Writes the fallback values as a new configuration file, creating its folder
                    // if it does not exist.
                    _systemConfigurationHelper.WriteSystemConfiguration(new SystemConfiguration
                    {
                        SystemQuit = Exit,
                        SystemEnabled = Enabled
                    }, createFolderIfNotExists: true);
                }
            }
        }

        protected override void DisposeManagedResources()
        {
            // Unsubscribing first stops watcher events from starting a check while the watcher is
            // being disposed.
            _fileWatcher.Changed -= OnSystemConfigurationChanged;
            _fileWatcher.Dispose();
            _throttledInvoker.Reset();
            _throttledInvoker.Dispose();
        }
    }
}
