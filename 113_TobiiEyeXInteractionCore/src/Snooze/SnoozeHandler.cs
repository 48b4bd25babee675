/*
 * Runs at most one timed snooze at a time. `Snooze` starts one, unless one is already running, and
 * schedules `EndSnooze` through a `ThrottledInvoker` after the planned duration. A prolong signal
 * registered on the context restarts that timer using the prolonged timeout. `EndSnooze` restores
 * the default duration from settings and raises `SnoozeEnded`. State is kept under `_syncRoot`,
 * while events, statistics and notifications happen after the lock is released.
 */
using System;
using Tobii.EyeX.Interaction.Foundation.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Core.Snooze
{
    public class SnoozeHandler : DisposableBase, ISnoozeHandler
    {
        private readonly IContext _context;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IUserSettings _settings;
        private readonly ThrottledInvoker _snoozeTimeInvoker;
        private readonly object _syncRoot = new object();
        private readonly INotificationLauncher _notificationLauncher;
        /// <summary>
        /// The handle for the prolong-signal registration. `DisposeManagedResources` treats 0 as
        /// "nothing to unregister".
        /// </summary>
        private readonly int _ticket;

        /// <summary>
        /// The duration for the current or next snooze, in seconds from settings. It is set to
        /// `SnoozeTimeout` on construction and after each snooze ends, and to
        /// `ProlongedSnoozeTimeout` on a prolong.
        /// </summary>
        private TimeSpan _snoozePlannedDuration;
        /// <summary>
        /// Set by each successful `Snooze`. It supplies the statistics key that a prolong records.
        /// </summary>
        private SnoozeClientInfo _client;
        private bool _isSnoozed;

        public event EventHandler SnoozeStarted;
        public event EventHandler SnoozeEnded;
        public event EventHandler SnoozeTimeIncreased;

        public bool IsSnoozed {
            get {
                lock (_syncRoot) {
                    return _isSnoozed;
                }
            }
        }

        public SnoozeHandler(IContext context, ITimerFactory timerFactory, IStatisticsRecorder statisticsRecorder, IUserSettings settings, INotificationLauncher notificationLauncher)
        {
            _context = context;
            _statisticsRecorder = statisticsRecorder;
            _settings = settings;
            _notificationLauncher = notificationLauncher;
            _snoozeTimeInvoker = new ThrottledInvoker(timerFactory);

            // The handler is registered before `ResetElapsedSnoozeValues` runs. A signal that
            // arrives earlier finds `_isSnoozed` false and is ignored.
            _ticket = _context.RegisterStateChangedHandler("signal.privacy.prolongsnoozeprivacyscreen",
                OnIncreaseSnoozeTime);
            // Loads the initial duration, so the first snooze lasts `SnoozeTimeout` seconds.
            ResetElapsedSnoozeValues();
        }

        private void OnIncreaseSnoozeTime(IAsyncData asyncData)
        {
            this.LogDebug("Prolong snooze signal received.");

            string prolongSnoozeStatKey;

            lock (_syncRoot) {
                if (!_isSnoozed) {
                    this.LogDebug("Can not prolong snooze duration when not actually snoozed.");
                    return;
                }

                // The new duration replaces the old one and counts from now. Example:
                // `SnoozeTimeout` 300 and `ProlongedSnoozeTimeout` 600, prolonged at second 100,
                // ends the snooze at second 700.
                _snoozePlannedDuration = TimeSpan.FromSeconds(_settings.Security.BlurScreen.ProlongedSnoozeTimeout);
                this.LogDebug($"New planned duration = {_snoozePlannedDuration}");

                // The invoker is reset before being triggered again with
                // `IgnoreIfAlreadyTriggered`, so the new duration is scheduled afresh instead of
                // the earlier pending end.
                _snoozeTimeInvoker.Reset();
                _snoozeTimeInvoker.Trigger(EndSnooze, _snoozePlannedDuration, TriggerMethod.IgnoreIfAlreadyTriggered);
                // The statistics key is read while the lock is held and recorded after it is
                // released.
                prolongSnoozeStatKey = _client.SnoozeTimeIncreasedStatisticsKey;
            }

            SnoozeTimeIncreased?.Invoke(this, new EventArgs());
            _statisticsRecorder.Record(prolongSnoozeStatKey);
        }

        protected override void DisposeManagedResources()
        {
            if (_ticket != 0) {
                try {
                    _context.UnregisterStateChangedHandler(_ticket);
                }
                catch (InteractionApiException e) {
                    // A failed unregistration is logged and then swallowed.
                    this.LogDebug($"Failed to unregister a state change handler: ", e);
                }
            }
        }

        public bool Snooze(SnoozeClientInfo client) {
            
            lock (_syncRoot) {
                // A second call during a snooze returns false and changes nothing.
                if (_isSnoozed) {
                    return false;
                }

                _isSnoozed = true;
                _client = client;

                this.LogDebug($"Snoozing... Planned duration = {_snoozePlannedDuration}");

                _snoozeTimeInvoker.Trigger(EndSnooze, _snoozePlannedDuration, TriggerMethod.IgnoreIfAlreadyTriggered);
            }

            // The event, statistics and notification run only after a snooze has actually started,
            // and outside the lock.
            SnoozeStarted?.Invoke(this, new EventArgs());

            _statisticsRecorder.Record(client.SnoozeStartedStatisticsKey);

            _notificationLauncher.ShowNotification(NotificationType.PrivacyScreenSnoozed);

            return true;
        }

        private void EndSnooze() {
            // Values are reset before `SnoozeEnded` is raised, so handlers see `IsSnoozed` as
            // false and the default duration already restored.
            ResetElapsedSnoozeValues();

            SnoozeEnded?.Invoke(this, new EventArgs());
        }

        private void ResetElapsedSnoozeValues() {
            lock (_syncRoot) {
                // The setting is read again each time, so a changed `SnoozeTimeout` applies to the
                // next snooze.
                _snoozePlannedDuration = TimeSpan.FromSeconds(_settings.Security.BlurScreen.SnoozeTimeout);
                _isSnoozed = false;
            }
        }
    }
}
