/*
 * Waits after installation for the Experience app to appear, then launches it once.
 * WaitForInstallationAndLaunch returns at once if the persisted HasLaunchedExperienceApp flag is
 * set. Otherwise it picks a startup option from a feature license, records a start timestamp and
 * fires a one-shot timer immediately. Each timer callback checks installation and, if the app is
 * absent, reschedules itself: every 5 seconds for the first 3 minutes, then every 15 minutes, with
 * the option dropped to silent and the Windows Store possibly opened once. Once the app is
 * installed, it is launched only under the launch option, and a successful launch is persisted.
 */
using System;
using System.Threading;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.UWP;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication
{
    public class ExperienceApplicationFirstTimeStarter : IExperienceApplicationFirstTimeStarter, IDisposable
    {
        /// <summary>
        /// Fixed identifier passed to the license provider; holding that license selects the launch
        /// option instead of silent processing.
        /// </summary>
        private readonly string LaunchExperienceAppAfterInstallationGuid = "0ac543a0-7ab9-448b-9e2f-4e7135418197";
        private readonly IFeatureLicenseProvider _featureLicenseProvider;
        private readonly ISystemLauncher _systemLauncher;
        private readonly IUserSettings _userSettings;
        private readonly ITimeProvider _timeProvider;
        private readonly ITimerFactory _timerFactory;
        private readonly ISystemEvents _systemEvents;
        /// <summary>
        /// Set when waiting starts; both the timeout test and the elapsed-time log measure from it.
        /// </summary>
        private MonotonicTimestamp _startTime;
        private readonly TimeSpan _waitForDownloadOfExperienceAppAfterInstallationTimeout = TimeSpan.FromMinutes(3);
        /// <summary>
        /// Created only by a WaitForInstallationAndLaunch call that gets past the persisted-flag
        /// check; until then it is null, which Dispose tolerates.
        /// </summary>
        private ITimer _checkIfExperienceAppIsInstalledTimer;
        /// <summary>
        /// Both intervals are used as one-shot due times: 5 seconds during the first three minutes,
        /// 15 minutes afterwards.
        /// </summary>
        private readonly int _initialPollingIntervalMs = (int) TimeSpan.FromSeconds(5).TotalMilliseconds;
        private readonly int _defaultPollingIntervalMs = (int) TimeSpan.FromMinutes(15).TotalMilliseconds;

        /// <summary>
        /// Can change from launch to silent once the timeout passes, and is not changed back while
        /// polling continues.
        /// </summary>
        private StartupOption _startupOption;

        private enum StartupOption
        {
            StartExperienceApplication,
            StartSilentBackgroundProcessing
        }

        public ExperienceApplicationFirstTimeStarter(IFeatureLicenseProvider featureLicenseProvider,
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
                return;
            }
            
            _startupOption = ShouldLaunchExperienceAppAfterInstallation
                                 ? StartupOption.StartExperienceApplication
                                 : StartupOption.StartSilentBackgroundProcessing;
            
            this.LogInfo($"Start waiting for Tobii Experience application to be installed, with startup option {_startupOption}");

            // The start time is recorded before the timer is created, since the first callback may
            // run right away and compare against it.
            _startTime = _timeProvider.Timestamp;
            _checkIfExperienceAppIsInstalledTimer = _timerFactory.Create(CheckIfExperienceAppIsInstalledTimerCallback);
            // A due time of 0 with an infinite period runs the check once immediately; further
            // checks happen only when a handler reschedules.
            _checkIfExperienceAppIsInstalledTimer.Change(0, Timeout.Infinite);
        }
        
        public void Dispose()
        {
            _checkIfExperienceAppIsInstalledTimer?.Dispose();
        }

        private void HandleExperienceApplicationIsNotInstalled()
        {
            // Example: a check 200 seconds after start is past the 180-second timeout, so this
            // branch runs; at 60 seconds the else branch polls again in 5 seconds. After the first
            // timeout pass, every later miss also lands here.
            if (_timeProvider.Timestamp - _startTime >= _waitForDownloadOfExperienceAppAfterInstallationTimeout)
            {
                this.LogWarning($"Experience app not installed within timeout after start of {_waitForDownloadOfExperienceAppAfterInstallationTimeout.TotalMinutes} minutes");
                // The store is considered only while the launch option is still active, and the
                // option switches to silent right after, so later timeouts skip it.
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
            // Under the silent option an installed app ends polling without launching and without
            // setting HasLaunchedExperienceApp, so the next WaitForInstallationAndLaunch call
            // starts over.
            if (_startupOption != StartupOption.StartExperienceApplication)
            {
                return;
            }
            
            var openLaunchTask = _systemLauncher.OpenTheExperienceApp();
            // Waits on the launcher's result on the timer callback thread.
            bool wasOpen = openLaunchTask.Result;
            // Neither outcome reschedules the timer, so a failed launch also ends polling for this
            // run.
            if (!wasOpen)
            {
                this.LogWarning($"Failed to launch Experience app, abort trying to launch application");
                return;
            }

            _userSettings.PersistentSettings.HasLaunchedExperienceApp = true;
        }

        private void OpenWindowsStore()
        {
            // A persisted flag limits this to one store opening across runs.
            if (_userSettings.PersistentSettings.HasLaunchedWindowsStore)
            {
                return;
            }
            
            this.LogInfo("Open windows store");
            _systemLauncher.OpenWindowsStore();
            _userSettings.PersistentSettings.HasLaunchedWindowsStore = true;
        }

        private void CheckIfExperienceAppIsInstalledTimerCallback(object state)
        {
            var installCheckTask = _systemLauncher.IsExperienceAppInstalled();
            // Waits on the installation check inside the timer callback before deciding.
            var isInstalled = installCheckTask.Result;
            this.LogDebug($"Checked if Experience app is installed. Is installed: {isInstalled}");
            
            // Exactly one handler runs per tick; only the not-installed handler rearms the timer.
            if (isInstalled)
            {
                HandleExperienceApplicationIsInstalled();
            }
            else
            {
                HandleExperienceApplicationIsNotInstalled();
            }
        }

        private TimeSpan ElapsedTimeSinceStart => _timeProvider.Timestamp - _startTime;
        private bool ShouldLaunchExperienceAppAfterInstallation => _featureLicenseProvider.HasLicense(LaunchExperienceAppAfterInstallationGuid);
    }
}
