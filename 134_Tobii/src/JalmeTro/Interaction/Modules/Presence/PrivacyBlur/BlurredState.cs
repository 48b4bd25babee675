/*
 * Handles the privacy-blur state in which the screen is covered. On entry it blurs through the
 * manager and opens a short window, SnoozeWithHidWithin seconds long, in which HID input snoozes
 * instead of unblurring. Once that window closes, HID input locks the session when face id is on,
 * or returns to Normal otherwise. With face id on, presence alone does not unblur. A recognized
 * face returns to Normal, and an unrecognized face moves to UnknownFaceDetected after a timeout,
 * during which HID input is ignored. Stop cancels both timers.
 */
using Tobii.JalmeTro.Interaction.Core.Extensions;
using Tobii.JalmeTro.Interaction.Core.Utils;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.JalmeTro.Interaction.Modules.Presence.PrivacyBlur
{
    internal class BlurredState : StateBase
    {
        private readonly ThrottledInvoker _snoozeTimerInvoker;
        private readonly ThrottledInvoker _faceUnrecognizedInvoker;

        /// <summary>
        /// True only during the snooze window that opens on entry; HidInput reads it to choose
        /// snooze over unblur or lock.
        /// </summary>
        private bool _canSnooze = true;

        public BlurredState(PrivacyBlurStateManager manager, ITimerFactory timerFactory)
            : base(manager)
        {
            _snoozeTimerInvoker = new ThrottledInvoker(timerFactory);
            _faceUnrecognizedInvoker = new ThrottledInvoker(timerFactory);
        }

        public override PrivacyBlurState Id => PrivacyBlurState.Blurred;

        public override void Start(BlurStateChangedReason? reason)
        {
            Manager.BlurScreen(reason);
            // Re-armed on every entry so each blur episode gets its own full snooze window.
            _canSnooze = true;
            // The delay is given in seconds and converted, so 5 becomes 5000 ms before _canSnooze
            // turns false.
            _snoozeTimerInvoker.Trigger(
                    () => _canSnooze = false, Manager.Settings.SnoozeWithHidWithin.SecondsToMilliseconds(), TriggerMethod.FirstTime);
        }

        public override void Stop()
        {
            _snoozeTimerInvoker.Reset();
            _faceUnrecognizedInvoker.Reset();
        }

        public override void Halt()
        {
            // The transition to Normal comes before the lock request, so the screen is unblurred
            // even when a lock follows.
            Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            this.LogInfo($"[Blurred]: OnHalt. Going to the [Normal] state to Unblur if needed");
            if (Manager.ShouldUseFaceId)
            {
                this.LogInfo("[Blurred]: OnHalt and face id enabled. Requesting session to lock.");
                Manager.Lock();
            }
        }

        public override void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence)
        {
            // With face id on, presence is not enough to unblur; only FaceRecognized leaves this
            // state.
            if (!Manager.ShouldUseFaceId)
            {
                this.LogInfo($"[Blurred]: presence detected and FaceId is disabled. Going to the [Normal] state");
                Manager.GoToState(PrivacyBlurState.Normal, reason);
            }
        }

        public override void FaceRecognized()
        {
            if (Manager.ShouldUseFaceId)
            {
                this.LogInfo("[Blurred]: A familiar face is detected. Going to the [Normal] state");
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.FaceRecognized);
                // Cancels a pending unknown-face transition so it cannot fire after the state has
                // returned to Normal.
                _faceUnrecognizedInvoker.Reset();
            }
        }

        public override void FaceUnrecognized()
        {
            // A pending timer is not restarted, so the timeout is measured from the first
            // unrecognized report and later reports do not push it back.
            if (_faceUnrecognizedInvoker.IsRunning)
            {
                return;
            }

            if (Manager.ShouldUseFaceId)
            {
                // The transition fires only if no FaceRecognized or Stop resets the invoker within
                // FaceUnrecognitionChangedTimeoutMs.
                _faceUnrecognizedInvoker.Trigger(
                    () =>
                    {
                        this.LogInfo("[Blurred]: An unfamiliar face is detected. Going to the [UnknownFaceDetected] state");
                        Manager.GoToState(PrivacyBlurState.UnknownFaceDetected, BlurStateChangedReason.FaceUnrecognized);
                    }, Manager.Settings.FaceId.FaceUnrecognitionChangedTimeoutMs);
            }
        }

        public override void HidInput()
        {
            // While an unknown-face transition is pending, input can neither snooze nor unblur the
            // screen.
            if (_faceUnrecognizedInvoker.IsRunning)
            {
                return;
            }

            if (_canSnooze)
            {
                this.LogInfo("[Blurred]: Hid input received withing snooze time. Going to [Snoozed] state");

                Manager.GoToState(PrivacyBlurState.Snoozed, BlurStateChangedReason.HidInput);
                return;
            }

            // The snooze window has closed, so input is treated as someone at the keyboard without
            // a recognized face.
            if (Manager.ShouldUseFaceId)
            {
                this.LogInfo("[Blurred]: Hid input received and the snooze time is over and no recognized face. Requesting session to lock.");
                Manager.Lock();
            }
            else
            {
                this.LogInfo("[Blurred]: Hid input received and snooze time is up and FaceId is disabled. Going to the [Normal] state");
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
            }
        }
    }
}
