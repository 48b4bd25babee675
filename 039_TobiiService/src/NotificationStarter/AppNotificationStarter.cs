/*
 * Drives the get-started notification until the EULA is found to be accepted. Start runs a
 * one-shot check at once; if the app is not installed or fails to launch, the check reschedules
 * itself after InitialPollingInterval. After the first successful launch, that check stops and a
 * second one-shot timer repeats a silent background launch every
 * SilentBackgroundProcessingTimeout. From then on, a power resume or session unlock also triggers
 * an immediate launch and restarts that timer. Every path checks the EULA first and stops
 * rescheduling once it is accepted; a logged-out or locked user only postpones the background
 * launch.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Service.EulaUtil;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Service.NotificationStarter
{
    /// <summary>
    /// Starter for Get Started notification
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "<Pending>")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "<Pending>")]
    internal sealed class AppNotificationStarter : IDisposable
    {
        private enum LoggedInState
        {
            LoggedIn,

            LoggedOut
        }

        private readonly ITimerFactory _timerFactory;

        private readonly ISystemEvents _systemEvents;

        private readonly IEulaHelper _eulaHelper;

        private readonly ILauncher _launcher;

        private readonly ISettings _settings;

        private ITimer _checkIfExperienceAppIsInstalledTimer;

        private ITimer _silentBackgroundCheckTimer;

        /// <summary>
        /// Starts as LoggedIn because no session event has been seen yet. Only the session-switch
        /// handler changes it, and it only runs once the background check is set up.
        /// </summary>
        private LoggedInState _userLoggedInState;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="timerFactory">Timer factory</param>
        /// <param name="systemEvents">System events</param>
        /// <param name="eulaHelper">Eula helper</param>
        /// <param name="launcher">ILauncher</param>
        /// <param name="settings">ISettings</param>
        public AppNotificationStarter(
            ITimerFactory timerFactory,
            ISystemEvents systemEvents,
            IEulaHelper eulaHelper,
            ILauncher launcher,
            ISettings settings)
        {
            _timerFactory = timerFactory;
            _systemEvents = systemEvents;
            _launcher = launcher;
            _settings = settings;
            _eulaHelper = eulaHelper;
            _userLoggedInState = LoggedInState.LoggedIn;
        }

        /// <summary>
        /// Starts Get Started notification procedure
        /// </summary>
        public void Start()
        {
            _checkIfExperienceAppIsInstalledTimer = _timerFactory.Create(CheckIfExperienceAppIsInstalledTimerCallback);
            // A due time of 0 with an infinite period fires the callback once, right away; later
            // runs happen only when the callback reschedules the timer itself.
            _checkIfExperienceAppIsInstalledTimer.Change(0, Timeout.Infinite);
        }

        /// <summary>
        /// Stops Get Started notification procedure
        /// </summary>
        public void Stop()
        {
            // The null-conditional calls make Stop safe to call before Start, and safe to call
            // twice (Dispose calls it again).
            _checkIfExperienceAppIsInstalledTimer?.Dispose();
            _checkIfExperienceAppIsInstalledTimer = null;
            _silentBackgroundCheckTimer?.Dispose();
            _silentBackgroundCheckTimer = null;
            _systemEvents.PowerModeChanged -= OnSystemEventsPowerModeChanged;
            _systemEvents.SessionSwitch -= OnSystemEventsSessionSwitched;
        }

        /// <summary>
        /// Each run ends in exactly one of three ways: EULA accepted (no reschedule), launched
        /// (switch to the background timer), or reschedule this same one-shot timer.
        /// </summary>
        private void CheckIfExperienceAppIsInstalledTimerCallback(object state)
        {
            if (HasEulaBeenAcceptedBefore())
            {
                this.LogInfo("Eula has been accepted before - no more GetStarted notification.");
                return;
            }

            var isAppInstalled = _launcher.LauchAppIfInstalled();
            this.LogInfo($"Checked if Experience app is installed and launched. Result: {isAppInstalled}");

            if (isAppInstalled)
            {
                SetupSilentBackgroundCheck();
            }
            else
            {
                this.LogInfo($"App is not installed or fail to start, scheduling another check withing {_settings.InitialPollingInterval} minutes");
                // The infinite period keeps this one-shot. For example, with the Settings default
                // of 30 minutes, a failed launch is retried 30 minutes later, and the retries
                // continue until a launch succeeds or the EULA is accepted.
                _checkIfExperienceAppIsInstalledTimer?.Change(_settings.InitialPollingInterval, Timeout.InfiniteTimeSpan);
            }
        }

        /// <summary>
        /// Reached only once, because the install check is not rescheduled after a successful
        /// launch, so the event handlers are subscribed only once.
        /// </summary>
        private void SetupSilentBackgroundCheck()
        {
            this.LogInfo("Creating silent background check");
            // The field must be assigned before RestartSilentBackgroundTimer, which works through
            // the field with ?. and would schedule nothing while it is still null.
            _silentBackgroundCheckTimer = _timerFactory.Create(OnSilentBackgroundTimerCallback);
            RestartSilentBackgroundTimer();
            _systemEvents.PowerModeChanged += OnSystemEventsPowerModeChanged;
            _systemEvents.SessionSwitch += OnSystemEventsSessionSwitched;
        }

        private void OnSilentBackgroundTimerCallback(object state)
        {
            this.LogInfo("Executing silent background check");

            // While the user is logged out or the session is locked, the launch is skipped but the
            // timer is still re-armed, so the check runs again one full timeout later.
            if (_userLoggedInState != LoggedInState.LoggedIn)
            {
                this.LogInfo("User is not logged in, delay check.");
                RestartSilentBackgroundTimer();
                return;
            }

            if (HasEulaBeenAcceptedBefore())
            {
                this.LogInfo("Eula has accepted, return from OnSilentBackgroundTimerCallback()");
                return;
            }

            // The launch result is ignored; the timer is re-armed whether or not the launch
            // succeeded.
            _ = _launcher.StartExperienceAppSilentBackgroundProcessing();
            RestartSilentBackgroundTimer();
        }

        private void RestartSilentBackgroundTimer()
        {
            this.LogInfo($"Setting up background check in {_settings.SilentBackgroundProcessingTimeout} minutes");
            _silentBackgroundCheckTimer?.Change(_settings.SilentBackgroundProcessingTimeout, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Only a resume triggers anything; suspend and status-change notifications are only
        /// logged.
        /// </summary>
        private void OnSystemEventsPowerModeChanged(object sender, Microsoft.Win32.PowerModeChangedEventArgs args)
        {
            this.LogInfo($"Received power mode change event {args.Mode}");
            if (args.Mode != Microsoft.Win32.PowerModes.Resume)
            {
                return;
            }

            if (_userLoggedInState != LoggedInState.LoggedIn)
            {
                return;
            }

            if (HasEulaBeenAcceptedBefore())
            {
                return;
            }

            // Launching on resume and then restarting the timer pushes the next periodic launch a
            // full timeout away from this one.
            _ = _launcher.StartExperienceAppSilentBackgroundProcessing();
            RestartSilentBackgroundTimer();
        }

        private void OnSystemEventsSessionSwitched(object sender, Microsoft.Win32.SessionSwitchEventArgs args)
        {
            this.LogInfo($"Received session switched event {args.Reason}");

            // Lock is treated like logoff, and unlock like logon. Any other reason leaves the
            // state unchanged.
            switch (args.Reason)
            {
                case Microsoft.Win32.SessionSwitchReason.SessionLogon:
                    _userLoggedInState = LoggedInState.LoggedIn;
                    break;
                case Microsoft.Win32.SessionSwitchReason.SessionLogoff:
                    _userLoggedInState = LoggedInState.LoggedOut;
                    break;
                case Microsoft.Win32.SessionSwitchReason.SessionLock:
                    _userLoggedInState = LoggedInState.LoggedOut;
                    break;
                case Microsoft.Win32.SessionSwitchReason.SessionUnlock:
                    _userLoggedInState = LoggedInState.LoggedIn;
                    break;
                default:
                break;
            }

            // Only unlock launches immediately; a plain logon just marks the user as logged in and
            // waits for the timer.
            if (args.Reason != Microsoft.Win32.SessionSwitchReason.SessionUnlock)
            {
                return;
            }

            if (HasEulaBeenAcceptedBefore())
            {
                return;
            }

            _ = _launcher.StartExperienceAppSilentBackgroundProcessing();
            RestartSilentBackgroundTimer();
        }

        private bool HasEulaBeenAcceptedBefore()
        {
            return _eulaHelper.HasEulaBeenAcceptedBefore();
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // These handlers are removed again inside Stop.
            _systemEvents.PowerModeChanged -= OnSystemEventsPowerModeChanged;
            _systemEvents.SessionSwitch -= OnSystemEventsSessionSwitched;
            Stop();
        }
    }
}
