/*
 * Handles the snoozed state, which unblurs for a limited time whose budget survives leaving and
 * re-entering it. Manager.IsBlurSnoozed marks a snooze in progress, while _snoozeStart and
 * _snoozePlannedDuration hold its start and length. Start notifies and records statistics only for
 * a fresh snooze, then schedules SnoozeEnded for the time remaining. Stop keeps those values while
 * the snooze is still in progress and the feature is enabled, and resets them otherwise.
 * SnoozeEnded returns to Normal if presence is seen, or to Blurred if not. IncreaseSnoozeTime
 * restarts the budget with the prolonged timeout.
 */
using System;
using Tobii.JalmeTro.Interaction.Core.Utils;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.Presence.PrivacyBlur
{
    internal class SnoozedState : StateBase
    {
        private readonly ThrottledInvoker _snoozeTimeInvoker;

        private readonly ITimeProvider _timeProvider;

        /// <summary>
        /// Measured on a monotonic clock, so changes to the wall clock do not stretch or shorten a
        /// snooze.
        /// </summary>
        private MonotonicTimestamp _snoozeStart;
        private TimeSpan _snoozePlannedDuration;

        public SnoozedState(PrivacyBlurStateManager manager, ITimerFactory timerFactory)
            : base(manager)
        {
            _timeProvider = timerFactory.TimeProvider;
            _snoozeTimeInvoker = new ThrottledInvoker(timerFactory);

            // Loads the default planned duration and clears the snooze flag before the first
            // Start.
            ResetElapsedSnoozeValues();
        }

        public override PrivacyBlurState Id => PrivacyBlurState.Snoozed;

        private TimeSpan SnoozeElapsedTime
        {
            get
            {
                // Without a snooze in progress, the elapsed time is zero, so a fresh snooze gets
                // its full planned duration.
                if (!Manager.IsBlurSnoozed)
                {
                    return TimeSpan.Zero;
                }

                // Includes time spent outside this state, since the timestamp is only set when a
                // snooze starts or is prolonged.
                return _timeProvider.Timestamp - _snoozeStart;
            }
        }

        public override void Start(BlurStateChangedReason? reason)
        {
            Manager.UnBlurSmoothly(reason);

            // Re-entering during a snooze that is still running neither notifies the user again
            // nor counts as a new snooze.
            if (!Manager.IsBlurSnoozed)
            {
                Manager.SnoozeNotification();
                Manager.RecordStatisticsAbout(Manager.BlurSnoozedStatisticsKey);
            }

            this.LogDebug("[Snoozed]: Starting...");
            this.LogInfo($"[Snoozed]: Planned duration = {_snoozePlannedDuration} ; Elapsed time = {SnoozeElapsedTime}");
            // With a planned 60 s, 20 s spent snoozed, and 10 s spent elsewhere before re-entry,
            // the elapsed time is 30 s and 30 s remain.
            var remaining = _snoozePlannedDuration - SnoozeElapsedTime;
            this.LogInfo($"[Snoozed]: Remaining = {remaining}");

            // A budget already used up is clamped to zero, so SnoozeEnded fires right away instead
            // of receiving a negative delay.
            _snoozeTimeInvoker.Trigger(SnoozeEnded, remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero);

            // The check must run before the flag is set just below; otherwise a fresh snooze would
            // never record its start time.
            if (!Manager.IsBlurSnoozed)
            {
                _snoozeStart = _timeProvider.Timestamp;
            }
            Manager.IsBlurSnoozed = true;
        }

        public override void Stop() 
        {
            _snoozeTimeInvoker?.Reset();

            // Keeping the values lets a later Start resume the same snooze; disabling the feature
            // drops it.
            if (Manager.IsBlurSnoozed && Manager.Settings.Enabled)
            {
                this.LogInfo($"[Snoozed]: Time remains before snooze ends ; Planned = {_snoozePlannedDuration} ; Elapsed time = {SnoozeElapsedTime}");
            }
            else
            {
                ResetElapsedSnoozeValues();
            }
        }

        public override void Halt()
        {
            this.LogInfo("[Snoozed]: halted, Going to [Normal] state.");
            Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
        }

        public override void IncreaseSnoozeTime()
        {
            this.LogInfo("[Snoozed]: Prolong snooze signal received.");

            // Replaces the planned duration rather than adding to it; the budget becomes
            // ProlongedSnoozeTimeout seconds from now.
            _snoozePlannedDuration = TimeSpan.FromSeconds(Manager.Settings.ProlongedSnoozeTimeout);
            this.LogInfo($"[Snoozed]: New planned duration = {_snoozePlannedDuration}");

            // As _snoozeTimeInvoker can be running from a previous Snooze action, we must reset it here being sure that the timer is started really from now.
            _snoozeTimeInvoker.Reset();
            _snoozeTimeInvoker.Trigger(SnoozeEnded, _snoozePlannedDuration);

            // Restarting the elapsed-time count keeps the remaining time consistent with the new
            // timer if the state is left and re-entered.
            _snoozeStart = _timeProvider.Timestamp;
            Manager.RecordStatisticsAbout(Manager.BlurSnoozeProlongedStatisticsKey);
        }

        private void SnoozeEnded()
        {
            // Clears the flag before the transition so the next entry into Snoozed counts as a
            // fresh snooze.
            ResetElapsedSnoozeValues();

            if (Manager.IsPresenceDetected)
            {
                this.LogInfo("[Snoozed]: Snooze ended, presence detected. Going to [Normal] state.");
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.SnoozeEnded);
            }
            else
            {
                this.LogInfo("[Snoozed]: Snooze ended, no presence detected. Going to [Blurred] state.");
                Manager.GoToState(PrivacyBlurState.Blurred, BlurStateChangedReason.SnoozeEnded);
            }
        }

        private void ResetElapsedSnoozeValues()
        {
            // Reads the setting each time, so a changed SnoozeTimeout applies from the next fresh
            // snooze.
            _snoozePlannedDuration = TimeSpan.FromSeconds(Manager.Settings.SnoozeTimeout);
            Manager.IsBlurSnoozed = false;
        }
    }
}
