/*
 * Drives the privacy blur as a state machine. One instance of each state is built up front and
 * kept by Id, and _currentState starts at Normal without its Enter being called. The public input
 * methods run directly on the caller and are forwarded to the current state. That state decides
 * whether to call GoToState and raises the outward events through the manager's private helpers.
 * GoToState runs Exit on the old state before Enter on the new one, and those two decide between
 * Blur, FastUnBlur and SmoothUnBlur. Timer callbacks post to the action queue and first check
 * CurrentStateId, so a timer that fires late does nothing.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;

namespace Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur {
    internal sealed class PrivacyBlurStateManager {

        /// <summary>
        /// One instance per PrivacyBlurState, built once; states keep their own fields between
        /// visits, so Enter must reset anything that should start fresh.
        /// </summary>
        private readonly Dictionary<PrivacyBlurState, StateBase> _states;
        private readonly IFaceIdFeature _faceIdFeature;
        private StateBase _currentState;


        private readonly IActionQueue _actionQueue;

        /// <summary>
        /// Read when Run decides whether to resume as Snoozed, and copied into CanSnooze each time
        /// a blurred state is entered; changing it does not affect a blurred state already entered.
        /// </summary>
        public bool IsSnoozable { get; set; } = true;

        public PrivacyBlurStateManager(
            BlurScreenSettings settings,
            IFaceIdFeature faceIdFeature,
            ITimerFactory timerFactory,
            IActionQueue actionQueue,
            IDisplayRequiredFlag displayRequiredFlag) {
            _faceIdFeature = faceIdFeature;
            Settings = settings;
            _actionQueue = actionQueue;
            // ToDictionary throws on a duplicate key, so each state class must report a distinct
            // Id.
            _states = new StateBase[] {
                    new NormalState(this),
                    new LockedState(this),
                    new BlurredState(this, timerFactory, _actionQueue),
                    new BlurredWithFaceIdState(this, timerFactory, _actionQueue),
                    new SnoozedState(this),
                    new PendingBlurState(this, timerFactory, _actionQueue, displayRequiredFlag),
                    new PendingUnBlurState(this, timerFactory, _actionQueue),
                }
                .ToDictionary(_ => _.Id);

            // Assigned directly rather than through GoToState, so no Enter runs at construction; a
            // later Run moves to Locked or Snoozed when needed.
            _currentState = _states[PrivacyBlurState.Normal];

        }

        public event System.EventHandler<BlurStateChangedEventArgs> Blur;
        public event System.EventHandler<BlurStateChangedEventArgs> FastUnBlur;
        public event System.EventHandler<BlurStateChangedEventArgs> SmoothUnBlur;
        public event System.EventHandler LockSession;
        public event System.EventHandler DisplayUnknownFaceAlert;
        public event System.EventHandler SnoozeRequested;
        public event System.EventHandler BlurDelayed;

        public PrivacyBlurState CurrentStateId => _currentState.Id;
        /// <summary>
        /// When true, PendingBlur never postpones blurring because of the display-required flag.
        /// </summary>
        public bool IgnoreDisplayRequiredFlag { get; set; }
        private BlurScreenSettings Settings { get; }
        private bool ShouldUseFaceId => _faceIdFeature.IsRunning;
        /// <summary>
        /// BlurTimeout and UnBlurTimeout are stored by the input methods just before they delegate,
        /// and the states read them back in their handlers and Enter methods.
        /// </summary>
        private System.TimeSpan BlurTimeout { get; set; }
        private System.TimeSpan UnBlurTimeout { get; set; }


        /// <summary>
        /// Unlike the other inputs, this is posted to the action queue, so the choice runs later on
        /// the queue's thread. A locked session wins over snooze, and snooze applies only while
        /// IsSnoozable is true; if the target is already current, GoToState changes nothing.
        /// </summary>
        public void Run(bool sessionIsLocked, bool isBlurSnoozed) {
            var reason = BlurStateChangedReason.OnRun;
            _actionQueue.Add(() => {
                if (sessionIsLocked) {
                    this.LogInfo("Run: session is locked");
                    GoToState(PrivacyBlurState.Locked, reason);
                    return;
                }

                if (isBlurSnoozed && IsSnoozable) {
                    this.LogInfo("Run: blur is snoozed");
                    GoToState(PrivacyBlurState.Snoozed, reason);
                    return;
                }

                this.LogInfo("Run: blur is neither locked nor snoozed");
                GoToState(PrivacyBlurState.Normal, reason);
            });
        }

        /// <summary>
        /// Halt is delegated to the current state; Blurred, PendingBlur, PendingUnBlur and Snoozed
        /// return to Normal, while Locked and Normal stay where they are.
        /// </summary>
        public void Halt() {
            this.LogInfo($"Halt: [{_currentState.Id}]");
            _currentState.Halt();
        }

        public void SessionLocked() {
            this.LogInfo($"[{_currentState.Id}] session locked, going to [Locked] state.");
            GoToState(PrivacyBlurState.Locked, BlurStateChangedReason.SessionLocked);

        }

        public void SessionUnlocked() {
            _currentState.SessionUnlocked();
        }

        public void SessionEnded() {
            this.LogInfo($"[{_currentState.Id}] session ended, going to [Normal] state.");
            GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.SessionEnded);
        }


        /// <summary>
        /// Same path as DetectedAbsence, but with a reason from the caller, which the blurred
        /// states use to decide how later presence is handled.
        /// </summary>
        public void PeekerBlur(BlurStateChangedReason reason, System.TimeSpan blurTimeout) {
            DetectedAbsence(reason, blurTimeout);
        }

        public void PeekerUnBlur(BlurStateChangedReason reason, System.TimeSpan unBlurTimeout) {
            DetectedPresence(BlurStateChangedReason.DetectedPresence, unBlurTimeout);
        }

        /// <summary>
        /// A zero unblur timeout makes the blurred states go straight to Normal instead of
        /// PendingUnBlur.
        /// </summary>
        public void DetectedPresence() {
            DetectedPresence(BlurStateChangedReason.DetectedPresence, System.TimeSpan.Zero);
        }

        /// <summary>
        /// From Normal, a zero timeout blurs at once and a positive one goes through PendingBlur;
        /// other states may ignore it.
        /// </summary>
        public void DetectedAbsence(System.TimeSpan blurTimeout) {
            DetectedAbsence(BlurStateChangedReason.DetectedAbsence, blurTimeout);
        }

        private void DetectedAbsence(BlurStateChangedReason blurStateChangedReason, System.TimeSpan blurTimeout) {
            BlurTimeout = blurTimeout;
            _currentState.DetectedAbsence(blurStateChangedReason);
        }

        private void DetectedPresence(BlurStateChangedReason reason, System.TimeSpan unBlurTimeout) {
            UnBlurTimeout = unBlurTimeout;
            _currentState.DetectedPresence(reason);
        }

        private void FaceRecognized(System.TimeSpan unBlurTimeout) {
            UnBlurTimeout = unBlurTimeout;
            _currentState.FaceRecognized();
        }

        /// <summary>
        /// Only PendingBlur and the two blurred states react; the other states inherit the empty
        /// handler.
        /// </summary>
        public void HidInput() {
            _currentState.HidInput();
        }

        /// <summary>
        /// The unblur timeout is stored first because BlurredWithFaceIdState reads it to choose
        /// between Normal and PendingUnBlur.
        /// </summary>
        public void FaceIdStatusRecognized(System.TimeSpan unBlurTimeout) {
            FaceRecognized(unBlurTimeout);
        }

        public void FaceIdStatusUnrecognized() {
            _currentState.FaceUnrecognized();

        }

        public void FaceIdStatusUnknown() {
            _currentState.FaceUnknown();
        }

        /// <summary>
        /// The log line is written even when the request is ignored. Asking for the current state
        /// does nothing: neither Exit nor Enter runs, so no blur events fire and no timers restart.
        /// Otherwise Exit runs while _currentState still holds the old state, then the swap
        /// happens, then Enter runs, so code reading CurrentStateId during Exit sees the old Id.
        /// </summary>
        public void GoToState(PrivacyBlurState stateId, BlurStateChangedReason reason) {
            this.LogInfo($"state change from {_currentState.Id} to {stateId} because {reason}");

            if (_currentState.Id == stateId) {
                return;
            }

            _currentState?.Exit(reason);
            _currentState = _states[stateId];
            _currentState.Enter(reason);
        }

        /// <summary>
        /// Raised from BlurredStateBase.Enter; the two unblur helpers below are raised from the
        /// Exit methods of the blurred and PendingUnBlur states.
        /// </summary>
        private void BlurScreen(BlurStateChangedReason reason) {
            Blur?.Invoke(this, new BlurStateChangedEventArgs { Reason = reason });
        }

        private void UnBlurFast(BlurStateChangedReason reason) {
            FastUnBlur?.Invoke(this, new BlurStateChangedEventArgs { Reason = reason });
        }

        private void UnBlurSmoothly(BlurStateChangedReason reason) {
            SmoothUnBlur?.Invoke(this, new BlurStateChangedEventArgs { Reason = reason });
        }

        private void Lock() {
            LockSession?.Invoke(this, new System.EventArgs());
        }

        private void UnknownFaceAlert() {
            DisplayUnknownFaceAlert?.Invoke(this, new System.EventArgs());
        }

        private void RequestedSnooze() {
            SnoozeRequested?.Invoke(this, new System.EventArgs());
        }

        private void DelayBlur() {
            BlurDelayed?.Invoke(this, new System.EventArgs());
        }

        [Conditional("DEBUG_VERIFY_ACTIONQUEUE_THREAD")]
        private void CheckActionQueueExecutionThread() {
            _actionQueue.CheckIfCurrentThreadEqualsExecThread();
        }


        /// <summary>
        /// The blurred state used when face id is not running; presence alone is enough to leave
        /// it.
        /// </summary>
        internal sealed class BlurredState : BlurredStateBase {
            public BlurredState(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue)
                : base(manager, timerFactory, actionQueue) {
            }

            public override PrivacyBlurState Id => PrivacyBlurState.Blurred;

            /// <summary>
            /// With UnBlurTimeout at zero, the move to Normal runs Exit with PendingUnBlur false,
            /// so SmoothUnBlur is raised now. Otherwise the flag makes Exit skip the unblur, and
            /// PendingUnBlurState raises it later.
            /// </summary>
            public override void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence) {
                if (Manager.UnBlurTimeout == System.TimeSpan.Zero) {
                    this.LogInfo("[Blurred]: presence detected. Going to the [Normal] state");
                    Manager.GoToState(PrivacyBlurState.Normal, reason);
                    return;
                }

                this.LogInfo("[Blurred]: presence detected. Going to the [PendingUnBlur] state");
                PendingUnBlur = true;
                Manager.GoToState(PrivacyBlurState.PendingUnBlur, reason);
            }
        }

        /// <summary>
        /// Shared by both blurred states: Blur is raised on entry, a snooze window opens on entry,
        /// and the unblur event is raised on exit.
        /// </summary>
        internal class BlurredStateBase : StateBase {
            private readonly ThrottledInvoker _snoozeTimerInvoker;
            private readonly IActionQueue _actionQueue;

            /// <summary>
            /// Set just before moving to PendingUnBlur so that Exit leaves the screen blurred;
            /// cleared on every Enter.
            /// </summary>
            protected bool PendingUnBlur;
            /// <summary>
            /// The reason this state was entered with; BlurredWithFaceIdState overwrites it on each
            /// presence report.
            /// </summary>
            protected BlurStateChangedReason Reason;
            protected bool CanSnooze = true;

            public BlurredStateBase(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue)
                : base(manager) {
                _actionQueue = actionQueue;
                _snoozeTimerInvoker = new ThrottledInvoker(timerFactory);
            }

            public override PrivacyBlurState Id { get; }

            public override void Enter(BlurStateChangedReason reason) {
                Reason = reason;

                // When returning from PendingUnBlur with UnBlurCanceled the screen was never
                // unblurred, so Blur is not raised again.
                if (reason != BlurStateChangedReason.UnBlurCanceled) {
                    Manager.BlurScreen(reason);
                }
                CanSnooze = Manager.IsSnoozable;
                // After SnoozeWithHidWithin seconds the callback is queued and closes the snooze
                // window, but only if this state is still current. For example, with a setting of
                // 5, HID input 3 seconds after entry snoozes, and input at 6 seconds goes to
                // Normal.
                _snoozeTimerInvoker.Trigger(() => {
                    _actionQueue.Add(() => {
                        if (Manager.CurrentStateId == Id) {
                            CanSnooze = false;
                        }
                    });


                }, System.TimeSpan.FromSeconds(Manager.Settings.SnoozeWithHidWithin));

                // Cleared after Blur is raised so that a flag left from an earlier visit cannot
                // suppress this visit's unblur on Exit.
                PendingUnBlur = false;
            }

            /// <summary>
            /// The snooze timer stops on every exit. Locking the session unblurs fast and any other
            /// exit unblurs smoothly, unless the move is to PendingUnBlur, which then owns the
            /// unblur.
            /// </summary>
            public override void Exit(BlurStateChangedReason reason) {
                _snoozeTimerInvoker.Reset();
                if (PendingUnBlur) {
                    return;
                }

                if (reason == BlurStateChangedReason.SessionLocked) {
                    Manager.UnBlurFast(reason);
                } else {
                    Manager.UnBlurSmoothly(reason);
                }
            }

            /// <summary>
            /// Going to Normal with OnHalt runs Exit, which raises SmoothUnBlur.
            /// </summary>
            public override void Halt() {
                _snoozeTimerInvoker.Reset();
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }

            /// <summary>
            /// Snoozed raises SnoozeRequested on entry; in both cases Exit unblurs smoothly.
            /// </summary>
            public override void HidInput() {
                if (CanSnooze) {
                    this.LogInfo("[Blurred]: Hid input received within snooze time. Going to [Snoozed] state");
                    Manager.GoToState(PrivacyBlurState.Snoozed, BlurStateChangedReason.HidInput);
                } else {
                    this.LogInfo("[Blurred]: Hid input received. Going to [Normal] state");
                    Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
                }
            }
        }

        /// <summary>
        /// The blurred state used while face id runs. Unblurring needs a recognized face, and
        /// unrecognized faces raise an alert.
        /// </summary>
        internal sealed class BlurredWithFaceIdState : BlurredStateBase {

            /// <summary>
            /// Whether the latest face id status was Recognized; reset on Enter and by the
            /// unrecognized and unknown reports.
            /// </summary>
            private bool _faceRecognized;

            public BlurredWithFaceIdState(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue)
                : base(manager, timerFactory, actionQueue) {
            }

            public override PrivacyBlurState Id => PrivacyBlurState.BlurredWithFaceId;

            public override void Enter(BlurStateChangedReason reason) {
                base.Enter(reason);
                _faceRecognized = false;
            }
            /// <summary>
            /// The base moves to Normal and unblurs first; LockSession is raised afterwards, while
            /// the manager is already in Normal.
            /// </summary>
            public override void Halt() {
                base.Halt();
                this.LogInfo("[Blurred]: OnHalt and face id enabled. Requesting session to lock.");
                Manager.Lock();
            }

            /// <summary>
            /// Presence alone never unblurs here. It matters only when the blur came from
            /// UserLookedAwayButStillTracking or AutoBlurOnPeeker and the new reason differs; then
            /// a face recognized earlier unblurs now. Example: the screen blurs with
            /// AutoBlurOnPeeker, FaceRecognized arrives and is held, then DetectedPresence arrives
            /// and calls UnBlur. Reason is updated afterwards, so a later FaceRecognized checks the
            /// newest reason.
            /// </summary>
            public override void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence) {
                if (reason != BlurStateChangedReason.UserLookedAwayButStillTracking && Reason == BlurStateChangedReason.UserLookedAwayButStillTracking ||
                    reason != BlurStateChangedReason.AutoBlurOnPeeker && Reason == BlurStateChangedReason.AutoBlurOnPeeker) {
                    if (_faceRecognized) {
                        UnBlur();
                    }
                }

                Reason = reason;
            }

            /// <summary>
            /// The flag is set before the check, so a face held back by a look-away or peeker blur
            /// can still unblur on a later presence report.
            /// </summary>
            public override void FaceRecognized() {
                _faceRecognized = true;

                if (Reason == BlurStateChangedReason.UserLookedAwayButStillTracking) {
                    this.LogInfo("[Blurred]: A familiar face is detected but user looked away but still tracking. Keep state");
                } else if (Reason == BlurStateChangedReason.AutoBlurOnPeeker) {
                    this.LogInfo("[Blurred]: A familiar face is detected but user looked away but still tracking. Keep state");
                } else {
                    UnBlur();
                }
            }

            /// <summary>
            /// Raises DisplayUnknownFaceAlert and stays in this state.
            /// </summary>
            public override void FaceUnrecognized() {
                _faceRecognized = false;
                this.LogInfo("[UnknownFaceDetected]: An unfamiliar face is recognized.");
                Manager.UnknownFaceAlert();
            }

            public override void FaceUnknown() {
                _faceRecognized = false;
                this.LogInfo("[UnknownFaceDetected]: An unknown face is recognized.");
            }

            /// <summary>
            /// Once the snooze window has closed and no face is recognized, input only raises
            /// LockSession and the state does not change; otherwise it snoozes or returns to Normal
            /// as the base does.
            /// </summary>
            public override void HidInput() {
                if (!CanSnooze && !_faceRecognized) {
                    this.LogInfo("[Blurred]: Hid input received no recognized face. Requesting session to lock.");
                    Manager.Lock();
                } else {
                    base.HidInput();
                }
            }

            /// <summary>
            /// Same split as BlurredState: a zero UnBlurTimeout goes straight to Normal with a
            /// smooth unblur on Exit; otherwise PendingUnBlur is set so that Exit skips the unblur.
            /// </summary>
            private void UnBlur() {
                if (Manager.UnBlurTimeout == System.TimeSpan.Zero) {
                    this.LogInfo("[Blurred]: A familiar face is detected. Going to the [Normal] state");
                    Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.FaceRecognized);
                    return;
                }

                this.LogInfo("[Blurred]: A familiar face is detected. Going to the [PendingUnBlur] state");
                PendingUnBlur = true;
                Manager.GoToState(PrivacyBlurState.PendingUnBlur, BlurStateChangedReason.FaceRecognized);
            }
        }

        /// <summary>
        /// Ignores presence, absence, HID and face id input through the base no-ops;
        /// SessionUnlocked is its own way out, besides Run, SessionEnded and direct GoToState
        /// calls.
        /// </summary>
        internal sealed class LockedState : StateBase {

            public LockedState(PrivacyBlurStateManager manager)
                : base(manager) {
            }

            public override PrivacyBlurState Id => PrivacyBlurState.Locked;

            /// <summary>
            /// Entering and leaving raise no blur events; when the session locks, the blurred
            /// states' Exit does the unblurring.
            /// </summary>
            public override void Enter(BlurStateChangedReason reason) {
            }


            public override void Exit(BlurStateChangedReason reason) {
            }


            public override void Halt() {
            }

            public override void SessionUnlocked() {

                this.LogInfo("[Locked]: Session unlocked. Going to [Normal] state");
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.SessionUnlocked);

            }
        }

        /// <summary>
        /// A resting state with no timers; only absence leaves it, and other inputs fall to the
        /// base no-ops.
        /// </summary>
        internal class NormalState : StateBase {

            public NormalState(PrivacyBlurStateManager manager)
                : base(manager){
            }

            public override PrivacyBlurState Id => PrivacyBlurState.Normal;

            public override void Enter(BlurStateChangedReason reason) {
            }

            public override void Exit(BlurStateChangedReason reason) {
            }

            public override void Halt() {
            }

            /// <summary>
            /// A TotalMilliseconds value below double.Epsilon treats a zero or negative timeout as
            /// immediate. Example: a timeout of 0 goes to Blurred, or to BlurredWithFaceId while
            /// face id runs; a 5 second timeout goes to PendingBlur, which blurs after 5 seconds.
            /// </summary>
            public override void DetectedAbsence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedAbsence) {

                this.LogInfo($"[Normal]: absence detected. Will blur in {Manager.BlurTimeout.TotalSeconds} seconds.");
                Manager.GoToState(Manager.BlurTimeout.TotalMilliseconds < double.Epsilon
                    ? Manager.ShouldUseFaceId ? PrivacyBlurState.BlurredWithFaceId : PrivacyBlurState.Blurred
                    : PrivacyBlurState.PendingBlur, reason);
            }
        }

        /// <summary>
        /// Waits for BlurTimeout before blurring; presence, HID input or a halt cancels the wait.
        /// The screen is not blurred while in this state; Blur is raised by the blurred state's
        /// Enter.
        /// </summary>
        internal sealed class PendingBlurState : StateBase {
            private readonly ThrottledInvoker _blurInvoker;
            private readonly IActionQueue _actionQueue;
            private readonly IDisplayRequiredFlag _displayRequiredFlag;

            public PendingBlurState(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue, IDisplayRequiredFlag displayRequiredFlag)
                : base(manager) {
                _actionQueue = actionQueue;
                _displayRequiredFlag = displayRequiredFlag;
                _blurInvoker = new ThrottledInvoker(timerFactory);
            }

            public override PrivacyBlurState Id => PrivacyBlurState.PendingBlur;

            public override void Enter(BlurStateChangedReason reason) {
                // The timer callback posts to the action queue instead of changing state on the
                // timer's thread.
                _blurInvoker.Trigger(() => {
                    _actionQueue.Add(() => {
                        GoToBlurState(reason);
                    });
                }, Manager.BlurTimeout);
            }

            /// <summary>
            /// The Id check drops a callback that was queued before this state was left.
            /// </summary>
            private void GoToBlurState(BlurStateChangedReason reason) {
                if (Manager.CurrentStateId != Id) {
                    return;
                }

                // While the display-required flag is set, the same wait is armed again and
                // BlurDelayed is raised each time. Blurring is thus postponed by whole BlurTimeout
                // periods until the flag clears or the state is left.
                if (ShouldDelayBlurring()) {
                    this.LogInfo("Blur screen is aborted because of ES_DISPLAY_REQUIRED");

                    _blurInvoker.Trigger(() => {
                        _actionQueue.Add(() => {
                            GoToBlurState(reason);
                        });
                    }, Manager.BlurTimeout);
                    Manager.DelayBlur();
                } else if (Manager.CurrentStateId == Id) {
                    Manager.GoToState(Manager.ShouldUseFaceId
                        ? PrivacyBlurState.BlurredWithFaceId
                        : PrivacyBlurState.Blurred, reason);
                }
            }

            /// <summary>
            /// Stopping the timer here covers every way out, including SessionLocked and
            /// SessionEnded from the manager.
            /// </summary>
            public override void Exit(BlurStateChangedReason reason) {
                _blurInvoker.Reset();
            }

            public override void Halt() {
                _blurInvoker.Reset();
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }

            /// <summary>
            /// The reason passed in is replaced with DetectedPresence for the move to Normal.
            /// </summary>
            public override void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence) {
                this.LogInfo($"[{Manager.CurrentStateId}]: Presence detected. Going to the [Normal] state");
                _blurInvoker.Reset();
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.DetectedPresence);
            }

            public override void HidInput() {
                this.LogInfo($"[{Manager.CurrentStateId}]: Hid detected. Going to the [Normal] state");
                _blurInvoker.Reset();
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
            }

            /// <summary>
            /// Example: with the flag set and IgnoreDisplayRequiredFlag false, this returns true;
            /// with IgnoreDisplayRequiredFlag true, the flag is not looked at.
            /// </summary>
            private bool ShouldDelayBlurring() {
                return !Manager.IgnoreDisplayRequiredFlag && _displayRequiredFlag.IsSet;
            }
        }

        /// <summary>
        /// Holds the blur for UnBlurTimeout before returning to Normal; absence or a face id
        /// failure during the wait sends it back to a blurred state.
        /// </summary>
        internal sealed class PendingUnBlurState : StateBase {
            private readonly ThrottledInvoker _unBlurInvoker;
            private readonly IActionQueue _actionQueue;

            public PendingUnBlurState(PrivacyBlurStateManager manager, ITimerFactory timerFactory, IActionQueue actionQueue)
                : base(manager) {
                _actionQueue = actionQueue;
                _unBlurInvoker = new ThrottledInvoker(timerFactory);
            }

            public override PrivacyBlurState Id => PrivacyBlurState.PendingUnBlur;

            public override void Enter(BlurStateChangedReason reason) {
                // Captures the entry reason, so the later move to Normal carries it, for example
                // FaceRecognized or DetectedPresence.
                _unBlurInvoker.Trigger(() => {
                    _actionQueue.Add(() => {
                        if (Manager.CurrentStateId == Id) {
                            Manager.GoToState(PrivacyBlurState.Normal, reason);
                        }
                    });
                }, Manager.UnBlurTimeout);
            }

            /// <summary>
            /// The deferred unblur happens here. Any exit whose reason is not UnBlurCanceled raises
            /// SmoothUnBlur, even on SessionLocked. A cancel back to a blurred state uses
            /// UnBlurCanceled, so the screen stays blurred and that state's Enter does not blur it
            /// again.
            /// </summary>
            public override void Exit(BlurStateChangedReason reason) {
                _unBlurInvoker.Reset();

                if (reason != BlurStateChangedReason.UnBlurCanceled) {
                    Manager.UnBlurSmoothly(reason);
                }
            }

            public override void Halt() {
                _unBlurInvoker.Reset();
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }

            /// <summary>
            /// Returns to BlurredWithFaceId while face id is running, otherwise to Blurred.
            /// </summary>
            public override void DetectedAbsence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedAbsence) {
                this.LogInfo($"[{Manager.CurrentStateId}]: absence detected. Will cancel un-blur in");
                Manager.GoToState(Manager.ShouldUseFaceId
                    ? PrivacyBlurState.BlurredWithFaceId
                    : PrivacyBlurState.Blurred, BlurStateChangedReason.UnBlurCanceled);
            }

            /// <summary>
            /// Always returns to BlurredWithFaceId, whether or not face id is running.
            /// </summary>
            public override void FaceUnrecognized() {
                this.LogInfo($"[{Manager.CurrentStateId}]: face unrecognized detected. Will cancel un-blur in");
                Manager.GoToState(PrivacyBlurState.BlurredWithFaceId, BlurStateChangedReason.UnBlurCanceled);
            }

            public override void FaceUnknown() {
                this.LogInfo($"[{Manager.CurrentStateId}]: face unknown detected. Will cancel un-blur in");
                Manager.GoToState(PrivacyBlurState.BlurredWithFaceId, BlurStateChangedReason.UnBlurCanceled);
            }
        }

        /// <summary>
        /// Raises SnoozeRequested on entry and ignores inputs; it is left only through Halt or
        /// manager calls such as SessionLocked, SessionEnded and Run.
        /// </summary>
        internal sealed class SnoozedState : StateBase {

            public SnoozedState(PrivacyBlurStateManager manager)
                : base(manager) {
            }

            public override PrivacyBlurState Id => PrivacyBlurState.Snoozed;


            public override void Enter(BlurStateChangedReason reason) {
                Manager.RequestedSnooze();
            }


            /// <summary>
            /// Leaving raises no unblur, because the blurred state's Exit already unblurred when
            /// snoozing began.
            /// </summary>
            public override void Exit(BlurStateChangedReason reason) {
            }


            public override void Halt() {
                this.LogInfo($"[Snoozed]: halted, Going to [Normal] state.");
                Manager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.OnHalt);
            }
        }

        /// <summary>
        /// The lifecycle members are abstract and must be implemented; the input handlers default
        /// to doing nothing, so a state reacts only to the inputs it overrides.
        /// </summary>
        internal abstract class StateBase {
            protected PrivacyBlurStateManager Manager { get; set; }

            public abstract PrivacyBlurState Id { get; }
            public abstract void Enter(BlurStateChangedReason reason);
            public abstract void Exit(BlurStateChangedReason reason);
            public abstract void Halt();

            protected StateBase(PrivacyBlurStateManager manager) {
                Manager = manager;
            }

            public virtual void SessionUnlocked() {
            }

            public virtual void DetectedPresence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedPresence) {
            }

            public virtual void DetectedAbsence(BlurStateChangedReason reason = BlurStateChangedReason.DetectedAbsence) {
            }

            public virtual void HidInput() {
            }

            public virtual void FaceRecognized() {
            }

            public virtual void FaceUnrecognized() {
            }

            public virtual void FaceUnknown() {
            }
        }
    }
}
