/*
 * Runs a privacy-blur state machine: callers report session, presence, HID-input and face-id
 * events, the manager forwards each to the current state object, and states decide transitions
 * through GoToState and raise the manager's blur, unblur, lock, alert and snooze events. Every
 * real transition runs the old state's Exit before the new state's Enter, and those two hooks are
 * where the Blur and unblur events are raised. Delayed blur, delayed unblur and the snooze window
 * use throttled timers whose callbacks are posted to the shared action queue and re-check the
 * current state before acting. Blur and unblur timeouts travel as manager properties set just
 * before each event is dispatched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur
{
    internal sealed class PrivacyBlurStateManager
    {
        private readonly IFaceIdFeature _faceIdFeature;
        /// <summary>
        /// One instance per state, keyed by its Id; the instances live as long as the manager and
        /// keep their fields between visits, which is why the blurred states reset their flags in
        /// Enter.
        /// </summary>
        private readonly Dictionary<PrivacyBlurState, StateBase> _states;
        /// <summary>
        /// Never null after construction and replaced only inside GoToState.
        /// </summary>
        private StateBase _currentState;
        private IActionQueue _actionQueue;
        public PrivacyBlurStateManager(BlurScreenSettings settings, IFaceIdFeature faceIdFeature, ITimerFactory timerFactory, IActionQueue actionQueue)
        {
            _faceIdFeature = faceIdFeature;
            Settings = settings;
            _actionQueue = actionQueue;
            // ToDictionary throws if two states report the same Id, so each PrivacyBlurState value
            // may appear at most once here; a value with no state in this list makes GoToState to
            // it throw KeyNotFoundException.
            _states = new StateBase[]
                          {
                              new NormalState(this),
                              new LockedState(this),
                              new BlurredState(this, timerFactory, _actionQueue),
                              new BlurredWithFaceIdState(this, timerFactory, _actionQueue),
                              new SnoozedState(this),
                              new PendingBlurState(this, timerFactory, _actionQueue),
                              new PendingUnBlurState(this, timerFactory, _actionQueue)
                          }.ToDictionary(s => s.Id, s => s);
            // Starts in Normal without calling Enter; Normal's Enter does nothing, so no event is
            // raised at construction.
            _currentState = _states[PrivacyBlurState.Normal];
        }

        private BlurScreenSettings Settings { get; }

        /// <summary>
        /// Blur now event.
        /// </summary>
        public event EventHandler<BlurStateChangedEventArgs> Blur;

        /// <summary>
        /// Quickly un-blur due to session lock event.
        /// </summary>
        public event EventHandler<BlurStateChangedEventArgs> FastUnBlur;

        /// <summary>
        /// Smoothly un-blur due to HidStarted Input or Session ended event.
        /// </summary>
        public event EventHandler<BlurStateChangedEventArgs> SmoothUnBlur;

        public event EventHandler LockSession;

        public event EventHandler DisplayUnknownFaceAlert;

        public event EventHandler SnoozeRequested;

        /// <summary>
        /// Timer callbacks compare this with their own Id so a firing queued for a state that has
        /// since been left does nothing.
        /// </summary>
        public PrivacyBlurState CurrentStateId => _currentState.Id;

        /// <summary>
        /// Sampled at the moment a blurred state is chosen, not when absence was first reported, so
        /// a face-id change during a pending blur decides which blurred state is entered.
        /// </summary>
        private bool ShouldUseFaceId => _faceIdFeature.IsRunning;

        /// <summary>
        /// Set by every absence report just before dispatch and read by Normal and PendingBlur; it
        /// keeps the last value passed in until the next absence report.
        /// </summary>
        private TimeSpan BlurTimeout { get; set; }

        /// <summary>
        /// Set by every presence or face-recognized report; zero means unblur at once, any other
        /// value goes through PendingUnBlur for that long.
        /// </summary>
        private TimeSpan UnBlurTimeout { get; set; }

        /// <summary>
        /// Unlike the other entry points, the transition is posted to the action queue and runs
        /// later; a locked session wins over snooze, and if the chosen state is already current
        /// GoToState does nothing, so Enter is not repeated.
        /// </summary>
        public void Run(bool sessionIsLocked, bool isBlurSnoozed)
        {
            var reason = BlurStateChangedReason.OnRun;
            _actionQueue.Add(() =>
                {
                    if (sessionIsLocked)
                    {
                        this.LogInfo("Run: session is locked");
                        GoToState(PrivacyBlurState.Locked, reason);
                    }
                    else if (isBlurSnoozed)
                    {
                        this.LogInfo("Run: blur is snoozed");
                        GoToState(PrivacyBlurState.Snoozed, reason);
                    }
                    else
                    {
                        this.LogInfo("Run: blur is neither locked nor snoozed");
                        GoToState(PrivacyBlurState.Normal, reason);
                    }
                });
        }

        /// <summary>
        /// Blurred, pending and snoozed states return to Normal with OnHalt (blurred and
        /// pending-unblur states raise SmoothUnBlur on the way out, and the face-id blurred state
        /// also requests a session lock), while Normal and Locked do nothing.
        /// </summary>
        public void Halt()
        {
            this.LogInfo($"Halt: [{_currentState.Id}]");
            _currentState.Halt();
        }

        /// <summary>
        /// Forces Locked from any state; leaving a blurred state with this reason raises
        /// FastUnBlur, while leaving PendingUnBlur still raises SmoothUnBlur.
        /// </summary>
        public void SessionLocked()
        {
            this.LogInfo($"[{_currentState.Id}] session locked, going to [Locked] state.");
            GoToState(PrivacyBlurState.Locked, BlurStateChangedReason.SessionLocked);
        }

        /// <summary>
        /// Only LockedState reacts, by moving to Normal; every other state ignores it.
        /// </summary>
        public void SessionUnlocked()
        {
            _currentState.SessionUnlocked();
        }

        /// <summary>
        /// Ends in Normal from any state; a blurred or pending-unblur state raises SmoothUnBlur on
        /// exit with reason SessionEnded.
        /// </summary>
        public void SessionEnded()
        {
            this.LogInfo($"[{_currentState.Id}] session ended, going to [Normal] state.");
            GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.SessionEnded);
        }

        /// <summary>
        /// Same path as DetectedAbsence but with the caller's reason, which the pending and blurred
        /// states carry along; AutoBlurOnPeeker, for example, later lets HID input snooze the plain
        /// blurred state even after the snooze window.
        /// </summary>
        public void PeekerBlur(BlurStateChangedReason reason, TimeSpan blurTimeout)
        {
            DetectedAbsence(reason, blurTimeout);
        }

        /// <summary>
        /// Reports presence with the given delay, so the plain blurred state waits unBlurTimeout in
        /// PendingUnBlur before unblurring.
        /// </summary>
        public void PeekerUnBlur(BlurStateChangedReason reason, TimeSpan unBlurTimeout)
        {
            DetectedPresence(BlurStateChangedReason.DetectedPresence, unBlurTimeout);
        }

        /// <summary>
        /// Uses a zero unblur delay, so the plain blurred state goes straight to Normal; this also
        /// overwrites any delay stored by an earlier report.
        /// </summary>
        public void DetectedPresence()
        {
            DetectedPresence(BlurStateChangedReason.DetectedPresence, TimeSpan.Zero);
        }

        /// <summary>
        /// Example: 5 s moves Normal to PendingBlur, which blurs 5 s later unless presence or HID
        /// input arrives first; TimeSpan.Zero blurs at once.
        /// </summary>
        public void DetectedAbsence(TimeSpan blurTimeout)
        {
            DetectedAbsence(BlurStateChangedReason.DetectedAbsence, blurTimeout);
        }

        /// <summary>
        /// The timeout must be stored before dispatch because the state reads Manager.BlurTimeout
        /// synchronously inside its handler.
        /// </summary>
        private void DetectedAbsence(BlurStateChangedReason blurStateChangedReason, TimeSpan blurTimeout)
        {
            BlurTimeout = blurTimeout;
            _currentState.DetectedAbsence(blurStateChangedReason);
        }

        private void DetectedPresence(BlurStateChangedReason reason, TimeSpan unBlurTimeout)
        {
            UnBlurTimeout = unBlurTimeout;
            _currentState.DetectedPresence(reason);
        }

        /// <summary>
        /// Stores the delay first for the same reason as the absence and presence paths; only the
        /// face-id blurred state reacts.
        /// </summary>
        private void FaceRecognized(TimeSpan unBlurTimeout)
        {
            UnBlurTimeout = unBlurTimeout;
            _currentState.FaceRecognized();
        }

        /// <summary>
        /// Pending blur is cancelled, blurred states snooze within the snooze window and afterwards
        /// return to Normal or request a lock; other states ignore it.
        /// </summary>
        public void HidInput()
        {
            _currentState.HidInput();
        }

        public void FaceIdStatusRecognized(TimeSpan unBlurTimeout)
        {
            FaceRecognized(unBlurTimeout);
        }

        /// <summary>
        /// Cancels a pending unblur back to the face-id blurred state, and in that blurred state
        /// raises DisplayUnknownFaceAlert; other states ignore it.
        /// </summary>
        public void FaceIdStatusUnrecognized()
        {
            _currentState.FaceUnrecognized();
        }

        /// <summary>
        /// Same routing as FaceIdStatusUnrecognized but no alert is raised.
        /// </summary>
        public void FaceIdStatusUnknown()
        {
            _currentState.FaceUnknown();
        }

        /// <summary>
        /// Same-state requests are logged and then dropped, so no Exit and Enter pair runs;
        /// otherwise Exit runs while CurrentStateId still reports the old state, and Enter runs
        /// after the switch.
        /// </summary>
        public void GoToState(PrivacyBlurState stateId, BlurStateChangedReason reason)
        {
            this.LogInfo($"state change from {_currentState.Id} to {stateId} because {reason}");
            if (_currentState.Id == stateId) return;
            _currentState?.Exit(reason);

            // Throws KeyNotFoundException if stateId has no registered state, after the old state
            // has already run Exit.
            _currentState = _states[stateId];
            _currentState.Enter(reason);
        }

        /// <summary>
        /// These raisers are private so only the nested state classes, which can reach private
        /// members of the enclosing class, fire the public events.
        /// </summary>
        private void BlurScreen(BlurStateChangedReason reason)
        {
            Blur?.Invoke(this, new BlurStateChangedEventArgs { Reason = reason });
        }

        private void UnBlurFast(BlurStateChangedReason reason)
        {
            FastUnBlur?.Invoke(this, new BlurStateChangedEventArgs { Reason = reason });
        }

        private void UnBlurSmoothly(BlurStateChangedReason reason)
        {
            SmoothUnBlur?.Invoke(this, new BlurStateChangedEventArgs { Reason = reason });
        }

        private void Lock()
        {
            LockSession?.Invoke(this, new EventArgs());
        }

        private void UnknownFaceAlert()
        {
            DisplayUnknownFaceAlert?.Invoke(this, new EventArgs());
        }

        private void RequestedSnooze()
        {
            SnoozeRequested?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Every event handler defaults to a no-op, so a state only reacts to the events it
        /// overrides; Enter, Exit and Halt must be supplied by each concrete state.
        /// </summary>
        internal abstract class StateBase
        {
            public abstract PrivacyBlurState Id { get; }
            public abstract void Enter(BlurStateChangedReason reason);
            public abstract void Exit(BlurStateChangedReason reason);
            public abstract void Halt();

            protected StateBase(PrivacyBlurStateManager manager)
            {
                Manager = manager;
            }

            protected PrivacyBlurStateManager Manager { get; set; }

            public virtual void SessionUnlocked()
            {
                // Nothing to do
            }

            /// <summary>
            /// The default reason applies only when a state is called without one; the manager's
            /// dispatch methods always pass a reason.
            /// </summary>
            public virtual void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence)
            {
                // Nothing to do
            }

            public virtual void DetectedAbsence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedAbsence)
            {
                // Nothing to do
            }

            public virtual void HidInput()
            {
                // Nothing to do
            }

            public virtual void IncreaseSnoozeTime()
            {
                // Nothing to do
            }

            public virtual void FaceRecognized()
            {
                // Nothing to do
            }

            public virtual void FaceUnrecognized()
            {
                // Nothing to do
            }

            public virtual void FaceUnknown()
            {
                // Nothing to do
            }
        }

        /// <summary>
        /// Resting state with no timers; among the forwarded events it reacts only to absence.
        /// </summary>
        internal class NormalState : StateBase
        {
            public NormalState(PrivacyBlurStateManager manager) : base(manager)
            {
            }

            public override PrivacyBlurState Id { get; } = PrivacyBlurState.Normal;
            public override void Enter(BlurStateChangedReason reason)
            {
                // Nothing to do
            }

            public override void Exit(BlurStateChangedReason reason)
            {
                // Nothing to do
            }

            public override void Halt()
            {
                // Nothing to do
            }

            public override void DetectedAbsence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedAbsence)
            {
                this.LogInfo($"[Normal]: absence detected. Will blur in {Manager.BlurTimeout.TotalSeconds} seconds.");
                // Example: BlurTimeout 0 gives TotalMilliseconds 0, below double.Epsilon, so the
                // screen blurs now (BlurredWithFaceId if face id is running); 3 s goes to
                // PendingBlur for 3 s. A negative timeout also blurs at once.
                Manager.GoToState(Manager.BlurTimeout.TotalMilliseconds < double.Epsilon
                    ? (Manager.ShouldUseFaceId ? PrivacyBlurState.BlurredWithFaceId : PrivacyBlurState.Blurred)
                    : PrivacyBlurState.PendingBlur, reason);
            }
        }

        /// <summary>
        /// Blurred state used when face id is not running; any presence report unblurs it, directly
        /// or through PendingUnBlur.
        /// </summary>
        internal sealed class BlurredState : BlurredStateBase
        {
            public BlurredState(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue) : base(manager, timerFactory, actionQueue)
            {
            }

            public override PrivacyBlurState Id => PrivacyBlurState.Blurred;

            public override void Halt()
            {
                base.Halt();
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }

            public override void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence)
            {
                // A zero delay unblurs right away, since leaving with PendingUnBlur false makes
                // Exit raise SmoothUnBlur; otherwise the flag is set first so Exit keeps the
                // screen blurred while PendingUnBlur counts down.
                if (Manager.UnBlurTimeout == TimeSpan.Zero)
                {
                    this.LogInfo("[Blurred]: presence detected. Going to the [Normal] state");
                    Manager.GoToState(PrivacyBlurState.Normal, reason);
                }
                else
                {
                    this.LogInfo("[Blurred]: presence detected. Going to the [PendingUnBlur] state");
                    PendingUnBlur = true;
                    Manager.GoToState(PrivacyBlurState.PendingUnBlur, reason);
                }
            }

            public override void HidInput()
            {
                // Peeker auto blur will disable hid modifications.
                if (CanSnooze || Reason == BlurStateChangedReason.AutoBlurOnPeeker)
                {
                    // Within the snooze window, or for a peeker blur at any time, the input moves
                    // to Snoozed.
                    base.HidInput();
                }
                else
                {
                    this.LogInfo("[Blurred]: Hid input received and snooze time is up. Going to the [Normal] state");
                    // Have to go to the normal state due to the screen can be blurred again.
                    Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
                }
            }
        }

        /// <summary>
        /// Shared blur behavior: Enter raises Blur and opens a snooze window, Exit closes it and
        /// raises the matching unblur unless the move is into PendingUnBlur.
        /// </summary>
        internal class BlurredStateBase : StateBase
        {
            private readonly ThrottledInvoker _snoozeTimerInvoker;
            private readonly IActionQueue _actionQueue;

            public BlurredStateBase(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue)
                : base(manager)
            {
                _actionQueue = actionQueue;
                _snoozeTimerInvoker = new ThrottledInvoker(timerFactory);
            }

            public override PrivacyBlurState Id { get; }

            /// <summary>
            /// Set only right before moving to PendingUnBlur so Exit leaves the blur in place;
            /// cleared on the next Enter.
            /// </summary>
            protected bool PendingUnBlur;
            /// <summary>
            /// True for SnoozeWithHidWithin seconds after Enter; decides whether HID input snoozes
            /// or escalates.
            /// </summary>
            protected bool CanSnooze = true;
            /// <summary>
            /// Reason this visit was entered with, kept for the later peeker and looked-away
            /// checks.
            /// </summary>
            protected BlurStateChangedReason Reason;

            public override void Enter(BlurStateChangedReason reason)
            {
                Reason = reason;
                // UnBlurCanceled means the screen never unblurred while in PendingUnBlur, so
                // blurring again is skipped.
                if (reason != BlurStateChangedReason.UnBlurCanceled)
                {
                    Manager.BlurScreen(reason);
                }
                CanSnooze = true;
                // Example: with SnoozeWithHidWithin = 10, HID input 4 s after blurring snoozes,
                // while 12 s after, CanSnooze is false. The callback runs on the action queue and
                // only acts if this state is still current.
                _snoozeTimerInvoker.Trigger(
                    () => _actionQueue.Add(() =>
                    {
                        if (Manager.CurrentStateId == Id)
                        {
                            CanSnooze = false;
                        }
                    }), TimeSpan.FromSeconds(Manager.Settings.SnoozeWithHidWithin));

                // Reset to make sure we don't go to pending un-blur state if we recognize the face again.
                PendingUnBlur = false;
            }

            public override void Exit(BlurStateChangedReason reason)
            {
                // Stops the snooze timer on every exit so it cannot fire while another state is
                // current.
                _snoozeTimerInvoker.Reset();

                // Moving into PendingUnBlur keeps the screen blurred; that state raises the unblur
                // when it is later left.
                if (PendingUnBlur)
                {
                    return;
                }

                // A session lock unblurs immediately; every other exit reason, including HidInput
                // into Snoozed and OnHalt, unblurs smoothly.
                if (reason == BlurStateChangedReason.SessionLocked)
                {
                    Manager.UnBlurFast(reason);
                }
                else
                {
                    Manager.UnBlurSmoothly(reason);
                }
            }

            public override void Halt()
            {
                _snoozeTimerInvoker.Reset();
                // Leaving through GoToState runs Exit, which raises SmoothUnBlur with reason
                // OnHalt.
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }

            public override void HidInput()
            {
                this.LogInfo("[Blurred]: Hid input received within snooze time. Going to [Snoozed] state");
                // Snoozed raises SnoozeRequested on entry, and this Exit raises SmoothUnBlur with
                // reason HidInput.
                Manager.GoToState(PrivacyBlurState.Snoozed, BlurStateChangedReason.HidInput);
            }
        }

        /// <summary>
        /// Blurred state used while face id is running: presence alone does not unblur it, a
        /// recognized face does unless the blur came from looking away or a peeker, and late HID
        /// input without a recognized face requests a session lock.
        /// </summary>
        internal sealed class BlurredWithFaceIdState : BlurredStateBase
        {
            public BlurredWithFaceIdState(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue) : base(manager, timerFactory, actionQueue)
            {
            }

            public override PrivacyBlurState Id => PrivacyBlurState.BlurredWithFaceId;

            /// <summary>
            /// Whether a familiar face has been reported during this visit; cleared on Enter and by
            /// unrecognized or unknown reports.
            /// </summary>
            private bool _faceRecognized = false;

            public override void Enter(BlurStateChangedReason reason)
            {
                base.Enter(reason);
                // Cleared after base.Enter so a recognition from a previous visit never carries
                // over.
                _faceRecognized = false;
            }

            public override void Halt()
            {
	            base.Halt();

	            // As we no longer always lock the session together with BlurScreen we have to lock the session here if face id is enabled
	            // otherwise a privacyguard that is auto-disabled due to timeout can be kept forever if no one comes back asking for a face id.
	            this.LogInfo("[Blurred]: OnHalt and face id enabled. Requesting session to lock.");
	            Manager.Lock();
        	}

            public override void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence)
            {
                // Unblurs only for a looked-away blur, after a familiar face was already
                // recognized, and when this report has a different reason; e.g. FaceRecognized
                // arrives first and keeps the state, then a DetectedPresence report calls UnBlur.
                if (reason != BlurStateChangedReason.UserLookedAwayButStillTracking &&
                    Reason == BlurStateChangedReason.UserLookedAwayButStillTracking &&
                    _faceRecognized)
                {
                    UnBlur();
                }
            }

            public override void FaceRecognized()
            {
                _faceRecognized = true;
                // Looked-away blurs wait for a later presence report instead of unblurring here;
                // for a peeker blur neither this method nor DetectedPresence unblurs.
                if (Reason == BlurStateChangedReason.UserLookedAwayButStillTracking)
                {
                    // Keeps a state until user back to the screen and face recognized
                    this.LogInfo("[Blurred]: A familiar face is detected but user looked away but still tracking. Keep state");
                }
                else if (Reason == BlurStateChangedReason.AutoBlurOnPeeker)
                {
                    this.LogInfo("[Blurred]: A familiar face is detected but user looked away but still tracking. Keep state");
                }
                else
                {
                    UnBlur();
                }
            }

            public override void FaceUnrecognized()
            {
                // Some other face is present. Do any desired policy checks, show overlay etc.
                // We are currently blurred, no point in keeping screen lit and potentially tempting other people to peek
                _faceRecognized = false;
                this.LogInfo("[UnknownFaceDetected]: An unfamiliar face is recognized.");
                // Raises DisplayUnknownFaceAlert; the state stays blurred.
                Manager.UnknownFaceAlert();
            }

            public override void FaceUnknown()
            {
                // Do any desired policy checks, show overlay etc.
                _faceRecognized = false;
                this.LogInfo("[UnknownFaceDetected]: An unknown face is recognized.");
            }

            public override void HidInput()
            {
                // A recognized face allows snoozing even after the window closes; without one,
                // late input asks for a session lock and the state itself does not change.
                if (CanSnooze || _faceRecognized)
                {
                    base.HidInput();
                }
                else
                {
                    this.LogInfo("[Blurred]: Hid input received no recognized face. Requesting session to lock.");
                    Manager.Lock();
                }
            }

            private void UnBlur()
            {
                // Same split as BlurredState.DetectedPresence, but the reason passed on is always
                // FaceRecognized, which PendingUnBlur later reuses when it reaches Normal.
                if (Manager.UnBlurTimeout == TimeSpan.Zero)
                {
                    this.LogInfo("[Blurred]: A familiar face is detected. Going to the [Normal] state");
                    Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.FaceRecognized);
                }
                else
                {
                    this.LogInfo("[Blurred]: A familiar face is detected. Going to the [PendingUnBlur] state");
                    PendingUnBlur = true;
                    Manager.GoToState(PrivacyBlurState.PendingUnBlur, BlurStateChangedReason.FaceRecognized);
                }
            }
        }


        /// <summary>
        /// Holds while the session is locked: it enters and leaves silently and answers only
        /// SessionUnlocked.
        /// </summary>
        internal sealed class LockedState : StateBase
        {
            public LockedState(PrivacyBlurStateManager manager) : base(manager)
            {
            }

            public override PrivacyBlurState Id => PrivacyBlurState.Locked;

            public override void Enter(BlurStateChangedReason reason)
            {
                // Nothing to do
            }

            public override void Exit(BlurStateChangedReason reason)
            {
                // Nothing to do
            }

            public override void Halt()
            {
                // Nothing to do
            }

            public override void SessionUnlocked()
            {
                this.LogInfo("[Locked]: Session unlocked. Going to [Normal] state");
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.SessionUnlocked);
            }
        }

        /// <summary>
        /// Waits out BlurTimeout before blurring; nothing has been blurred yet, so leaving raises
        /// no unblur event.
        /// </summary>
        internal sealed class PendingBlurState : StateBase
        {
            private readonly ThrottledInvoker _blurInvoker;
            private readonly IActionQueue _actionQueue;

            public PendingBlurState(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue) : base(manager)
            {
                _actionQueue = actionQueue;
                _blurInvoker = new ThrottledInvoker(timerFactory);
            }

            public override PrivacyBlurState Id => PrivacyBlurState.PendingBlur;

            public override void Enter(BlurStateChangedReason reason)
            {
                // The timeout is read at Enter, and the captured reason (e.g. AutoBlurOnPeeker)
                // becomes the blurred state's Reason; the current-state check turns a late queued
                // callback into a no-op.
                _blurInvoker.Trigger(() =>
                    _actionQueue.Add(() =>
                {
                    if (Manager.CurrentStateId == Id)
                    {
                        Manager.GoToState(Manager.ShouldUseFaceId ? PrivacyBlurState.BlurredWithFaceId : PrivacyBlurState.Blurred,
                            reason);
                    }
                }), Manager.BlurTimeout);
            }

            public override void Exit(BlurStateChangedReason reason)
            {
                // Stops the countdown whichever way the state is left, including SessionLocked or
                // Run.
                _blurInvoker.Reset();
            }

            public override void Halt()
            {
                _blurInvoker.Reset();
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }

            /// <summary>
            /// Presence or HID input cancels the countdown and returns to Normal without any blur
            /// event.
            /// </summary>
            public override void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence)
            {
                this.LogInfo($"[{Manager.CurrentStateId}]: Presence detected. Going to the [Normal] state");
                _blurInvoker.Reset();

                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }

            public override void HidInput()
            {
                this.LogInfo($"[{Manager.CurrentStateId}]: Hid detected. Going to the [Normal] state");
                _blurInvoker.Reset();

                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
            }
        }

        /// <summary>
        /// The screen stays blurred while UnBlurTimeout runs down; reaching Normal raises
        /// SmoothUnBlur, while absence or an unfamiliar face returns to a blurred state with
        /// UnBlurCanceled so that neither Blur nor an unblur fires.
        /// </summary>
        internal sealed class PendingUnBlurState : StateBase
        {
            private readonly ThrottledInvoker _unBlurInvoker;
            private readonly IActionQueue _actionQueue;

            public PendingUnBlurState(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue) : base(manager)
            {
                _actionQueue = actionQueue;
                _unBlurInvoker = new ThrottledInvoker(timerFactory);
            }

            public override PrivacyBlurState Id => PrivacyBlurState.PendingUnBlur;

            public override void Enter(BlurStateChangedReason reason)
            {
                // Example: entered with UnBlurTimeout 2 s and reason FaceRecognized, it moves to
                // Normal 2 s later if still current, and Exit raises SmoothUnBlur with
                // FaceRecognized.
                _unBlurInvoker.Trigger(() =>
                    _actionQueue.Add(() =>
                    {
                        if (Manager.CurrentStateId == Id)
                        {
                            Manager.GoToState(PrivacyBlurState.Normal, reason);
                        }
                    }), Manager.UnBlurTimeout);
            }

            public override void Exit(BlurStateChangedReason reason)
            {
                _unBlurInvoker.Reset();
                // UnBlurCanceled means the screen goes back to blurred; every other reason,
                // including SessionLocked and OnHalt, ends the blur smoothly.
                if (reason != BlurStateChangedReason.UnBlurCanceled)
                {
                    Manager.UnBlurSmoothly(reason);
                }
            }

            public override void Halt()
            {
                // Cancels the timer and goes to Normal, whose transition runs Exit and raises the
                // unblur.
                _unBlurInvoker.Reset();
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }

            public override void DetectedAbsence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedAbsence)
            {
                this.LogInfo($"[{Manager.CurrentStateId}]: absence detected. Will cancel un-blur in");
                // Picks the blurred state from the current face-id status; either one skips the
                // Blur event because of UnBlurCanceled.
                Manager.GoToState(Manager.ShouldUseFaceId ? PrivacyBlurState.BlurredWithFaceId : PrivacyBlurState.Blurred,
                    BlurStateChangedReason.UnBlurCanceled);
            }

            public override void FaceUnrecognized()
            {
                this.LogInfo($"[{Manager.CurrentStateId}]: face unrecognized detected. Will cancel un-blur in");
                // Returns to the face-id blurred state without checking ShouldUseFaceId.
                Manager.GoToState(PrivacyBlurState.BlurredWithFaceId, BlurStateChangedReason.UnBlurCanceled);
            }

            public override void FaceUnknown()
            {
                this.LogInfo($"[{Manager.CurrentStateId}]: face unknown detected. Will cancel un-blur in");
                Manager.GoToState(PrivacyBlurState.BlurredWithFaceId, BlurStateChangedReason.UnBlurCanceled);
            }
        }

        /// <summary>
        /// Entered from a blurred state by HID input or by Run; it raises SnoozeRequested and
        /// ignores presence, absence, HID and face-id reports, leaving only through Halt or a
        /// forced transition such as SessionLocked, SessionEnded or Run.
        /// </summary>
        internal sealed class SnoozedState : StateBase
        {
            public SnoozedState(PrivacyBlurStateManager manager) : base(manager)
            {
            }

            public override PrivacyBlurState Id => PrivacyBlurState.Snoozed;

            public override void Enter(BlurStateChangedReason reason)
            {
                Manager.RequestedSnooze();
            }

            public override void Exit(BlurStateChangedReason reason)
            {
                // Nothing to do
            }

            public override void Halt()
            {
                this.LogInfo("[Snoozed]: halted, Going to [Normal] state.");
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }
        }

        [Conditional("DEBUG_VERIFY_ACTIONQUEUE_THREAD")]
        void CheckActionQueueExecutionThread()
        {
            _actionQueue.CheckIfCurrentThreadEqualsExecThread();
        }
    }

    /// <summary>
    /// Carries the reason for a Blur, FastUnBlur or SmoothUnBlur event; the manager creates a new
    /// instance for each raise.
    /// </summary>
    public class BlurStateChangedEventArgs : EventArgs
    {
        public BlurStateChangedReason Reason { get; set; }
    }
}
