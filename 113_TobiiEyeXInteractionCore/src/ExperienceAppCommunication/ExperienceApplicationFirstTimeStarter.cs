/*
 * Waits for the Experience app to be installed, launches it once, and then keeps prompting it to
 * do silent background processing. WaitForInstallationAndLaunch checks a persisted flag: if an
 * earlier launch succeeded, it goes straight to the background loop; if not, it picks the startup
 * mode from a feature license, records the start time and fires a one-shot check at once. The
 * check callback re-arms itself until the app appears, then launches it and starts the background
 * loop. That loop is a self-re-arming one-shot timer, plus power-resume and session-unlock
 * handlers. Dispose removes both handlers and both timers.
 */
using System;
using System.Threading;
using Microsoft.Win32;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.UWP;

namespace Tobii.EyeX.Interaction.Core.ExperienceAppCommunication
{
    public class ExperienceApplicationFirstTimeStarter : IExperienceApplicationFirstTimeStarter
    {
        /// <summary>
        /// License key passed to HasLicense; holding it selects opening the app in the foreground
        /// instead of silent background processing.
        /// </summary>
        private readonly string LaunchExperienceAppAfterInstallationGuid = "0AC543A0-7AB9-448B-9E2F-4E7135418197";

        /// <summary>
        /// Measured against _startTime. Once it is exceeded, checks slow from every 5 seconds to
        /// every 15 minutes and the mode becomes silent.
        /// </summary>
        private readonly TimeSpan _waitForDownloadOfExperienceAppAfterInstallationTimeout = TimeSpan.FromMinutes(3);
        private readonly int _initialPollingIntervalMs = (int) TimeSpan.FromSeconds(5).TotalMilliseconds;
        /// <summary>
        /// Fifteen minutes is 900000 ms, which fits in the int that Change takes here.
        /// </summary>
        private readonly int _defaultPollingIntervalMs = (int)TimeSpan.FromMinutes(15).TotalMilliseconds;

        private readonly IFeatureLicenseProvider _featureLicenseProvider;
        private readonly ISystemLauncher _systemLauncher;
        private readonly IUserSettings _userSettings;
        private readonly ITimeProvider _timeProvider;
        private readonly ITimerFactory _timerFactory;
        private readonly ISystemEvents _systemEvents;
        /// <summary>
        /// Set once per WaitForInstallationAndLaunch and never reset, so after the first timeout
        /// every later failed check also takes the timed-out branch.
        /// </summary>
        private MonotonicTimestamp _startTime;
        /// <summary>
        /// One-shot timer (period Infinite); only the callback re-arms it, through
        /// HandleExperienceApplicationIsNotInstalled.
        /// </summary>
        private ITimer _checkIfExperienceAppIsInstalledTimer;
        /// <summary>
        /// Starts from the license check and can only move to silent processing, in
        /// HandleExperienceApplicationIsNotInstalled.
        /// </summary>
        private StartupOption _startupOption;
        /// <summary>
        /// Null until SetupSilentBackgroundCheck runs; RestartSilentBackgroundTimer relies on the
        /// null-conditional call for that case.
        /// </summary>
        private ITimer _silentBackgroundCheckTimer;

        public ExperienceApplicationFirstTimeStarter(
            IFeatureLicenseProvider featureLicenseProvider,
            ISystemLauncher systemLauncher,
            IUserSettings userSettings, 
            ITimeProvider timeProvider, 
            ITimerFactory timerFactory,
            ISystemEvents systemEvents)
        {
            _featureLicenseProvider = featureLicenseProvider;
            _systemLauncher = systemLauncher;
            _userSettings = userSettings;
            _timeProvider = timeProvider;
            _timerFactory = timerFactory;
            _systemEvents = systemEvents;
        }

        public void WaitForInstallationAndLaunch()
        {
            if (_userSettings.PersistentSettings.HasLaunchedExperienceApp)
            {
                SetupSilentBackgroundCheck();
                return;
            }

            _startupOption = ShouldLaunchExperienceAppAfterInstallation
                ? StartupOption.StartExperienceApplication 
                : StartupOption.StartSilentBackgroundProcessing;

            this.LogInfo($"Start waiting for Tobii Experience application to be installed, with startup option {_startupOption}");

            _startTime = _timeProvider.Timestamp;
            _checkIfExperienceAppIsInstalledTimer = _timerFactory.Create(CheckIfExperienceAppIsInstalledTimerCallback);
            // A due time of 0 and an infinite period run the first check immediately and only
            // once; each later check is scheduled by the callback.
            _checkIfExperienceAppIsInstalledTimer.Change(0, Timeout.Infinite);
        }

        public void Dispose()
        {
            // Removing handlers that were never added is harmless, and the null-conditional
            // disposals cover timers that were never created.
            _systemEvents.PowerModeChanged -= OnSystemEventsPowerModeChanged;
            _systemEvents.SessionSwitch -= OnSystemEventsSessionSwitched;
            _checkIfExperienceAppIsInstalledTimer?.Dispose();
            _silentBackgroundCheckTimer?.Dispose();
        }

        private void HandleExperienceApplicationIsNotInstalled()
        {
            // Example: checks run at 0, 5, 10 … seconds. Around 180 s the elapsed time reaches 3
            // minutes, so this branch runs and the next check comes 15 minutes later. Because
            // _startTime stays fixed, every check after that lands here too.
            if (_timeProvider.Timestamp - _startTime >= _waitForDownloadOfExperienceAppAfterInstallationTimeout)
            {
                this.LogWarning($"Experience app not installed within timeout after start of {this._waitForDownloadOfExperienceAppAfterInstallationTimeout.TotalMinutes} minutes");

                // After the switch on the line below, later timeouts skip this. OpenWindowsStore
                // also refuses to run twice across runs.
                if (_startupOption == StartupOption.StartExperienceApplication)
                {
                    OpenWindowsStore();
                }

                this.LogInfo($"scheduling another try within {TimeSpan.FromMilliseconds(_defaultPollingIntervalMs).TotalMinutes} minutes to start it silently");

                _startupOption = StartupOption.StartSilentBackgroundProcessing;
                _checkIfExperienceAppIsInstalledTimer.Change(_defaultPollingIntervalMs, Timeout.Infinite);
            }
            else
            {
                this.LogDebug($"Scheduling another try withing {TimeSpan.FromMilliseconds(_initialPollingIntervalMs).TotalSeconds} seconds");
                _checkIfExperienceAppIsInstalledTimer.Change(_initialPollingIntervalMs, Timeout.Infinite);
            }
        }

        private void HandleExperienceApplicationIsInstalled()
        {
            this.LogInfo($"Experience app is installed: elapsed time after start {ElapsedTimeSinceStart.TotalSeconds} seconds");

            // .Result blocks the timer thread until the async launch completes.
            var launchSuccessful = _startupOption == StartupOption.StartExperienceApplication
                ? _systemLauncher.OpenTheExperienceApp().Result
                : _systemLauncher.StartExperienceAppSilentBackgroundProcessing();

            // On failure the flag stays false and no further install check is scheduled, so
            // another launch attempt needs a new WaitForInstallationAndLaunch call.
            if (!launchSuccessful)
            {
                this.LogWarning("Failed to launch Experience app, abort trying to launch application");
                return;
            }

            // Persisted so the next WaitForInstallationAndLaunch skips the install wait and so the
            // resume and unlock handlers act.
            _userSettings.PersistentSettings.HasLaunchedExperienceApp = true;
        }

        private void OpenWindowsStore()
        {
            if (_userSettings.PersistentSettings.HasLaunchedWindowsStore)
            {
                return;
            }
            
            this.LogInfo("Open windows store");
            _systemLauncher.OpenWindowsStore();
            // Set right after the call without checking any result, so the store opens at most
            // once across runs.
            _userSettings.PersistentSettings.HasLaunchedWindowsStore = true;
        }

        private void CheckIfExperienceAppIsInstalledTimerCallback(object state)
        {
            // Blocks the timer thread until the installation query completes.
            var isInstalled = _systemLauncher.IsExperienceAppInstalled().Result;
            this.LogDebug($"Checked if Experience app is installed. Is installed: {isInstalled}");

            if (isInstalled)
            {
                HandleExperienceApplicationIsInstalled();
                // Runs whether or not the launch succeeded. The timer loop then starts silent
                // processing regardless of the flag, while the event handlers still check it.
                SetupSilentBackgroundCheck();
            }
            else
            {
                HandleExperienceApplicationIsNotInstalled();
            }
        }

        private enum StartupOption
        {
            StartExperienceApplication,
            StartSilentBackgroundProcessing
        }

        private void SetupSilentBackgroundCheck()
        {
            this.LogInfo("Creating silent background check");

            _silentBackgroundCheckTimer = _timerFactory.Create(OnSilentBackgroundTimerCallback);
            RestartSilentBackgroundTimer();
            
            _systemEvents.PowerModeChanged += OnSystemEventsPowerModeChanged;
            _systemEvents.SessionSwitch += OnSystemEventsSessionSwitched;
        }

        private void OnSystemEventsPowerModeChanged(object sender, PowerModeChangedEventArgs args)
        {
            this.LogInfo($"Received power mode change event {args.Mode}, has launched app {_userSettings.PersistentSettings.HasLaunchedExperienceApp}");

            // Only a resume from suspend triggers a run; other power mode changes are just logged.
            if (args.Mode != PowerModes.Resume)
            {
                return;
            }

            if (_userSettings.PersistentSettings.HasLaunchedExperienceApp)
            {
                // Runs at once and restarts the countdown, so a periodic run does not follow
                // shortly after this one.
                _systemLauncher.StartExperienceAppSilentBackgroundProcessing();
                RestartSilentBackgroundTimer();
            }
        }

        private void OnSystemEventsSessionSwitched(object sender, SessionSwitchEventArgs args)
        {
            this.LogInfo($"Received session switched event {args.Reason}, has launched app {_userSettings.PersistentSettings.HasLaunchedExperienceApp}");

            if (args.Reason != SessionSwitchReason.SessionUnlock)
            {
                return;
            }

            if (_userSettings.PersistentSettings.HasLaunchedExperienceApp)
            {
                _systemLauncher.StartExperienceAppSilentBackgroundProcessing();
                RestartSilentBackgroundTimer();
            }
        }

        private void OnSilentBackgroundTimerCallback(object state)
        {
            this.LogInfo("Executing silent background check");

            _systemLauncher.StartExperienceAppSilentBackgroundProcessing();
            RestartSilentBackgroundTimer();
        }

        private void RestartSilentBackgroundTimer()
        {
            this.LogInfo($"Setting up background check in {_userSettings.PersistentSettings.SilentBackgroundProcessingTimeoutSeconds} seconds");
            // Each run re-arms one interval from now. With a setting of 600, runs happen every 10
            // minutes, and any resume or unlock resets the countdown.
            _silentBackgroundCheckTimer?.Change(TimeSpan.FromSeconds(_userSettings.PersistentSettings.SilentBackgroundProcessingTimeoutSeconds), Timeout.InfiniteTimeSpan);
        }

        private TimeSpan ElapsedTimeSinceStart => _timeProvider.Timestamp - _startTime;

        private bool ShouldLaunchExperienceAppAfterInstallation => _featureLicenseProvider.HasLicense(LaunchExperienceAppAfterInstallationGuid);
    }
}
