/*
 * Decides which finger-count behavior to run from the touchpad state machine's transitions, and
 * owns the touchpad acquisition flag. Once OnRun subscribes to StateChanged, each transition
 * either starts a behavior or halts the current one; a start may come after a short delay that
 * lets more fingers land. At most one behavior is current at a time, and its Run and Halt are
 * dispatched to a dedicated gesture thread. Setting AcquireTouchPad turns the Synaptics driver's
 * own gesture handling off while the touchpad is acquired and back on when it is released. OnHalt
 * unsubscribes, releases the touchpad, cancels pending activations and halts the current behavior.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Touchpad;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class TouchpadBehaviorController : RunnableBase,
        IAcquireTouchPad,
        IKnowIfRunning
    {
        /// <summary>
        /// Delay before committing to a one- or two-finger behavior. If a further finger lands
        /// within these 100 ms, the later state resets the pending invoker and the higher-finger
        /// behavior wins.
        /// </summary>
        private const int TransitionToMoreFingersThresholdMs = 100;

        private readonly IUserSettings _usersettings;
        private readonly ITouchpadService _touchpadService;
        private readonly ITouchPadStateMachine _stateMachine;
        private readonly TwoFingerBehaviorActivator _twoFingerBehaviorActivator;
        private readonly ThreeFingerBehaviorActivator _threeFingerBehaviorActivator;
        private readonly IAvailabilityController _availabilityController;
        private readonly OneFingerBehaviorActivator _oneFingerBehaviorActivator;
        private readonly object _currentBehaviorLock = new object();
        private readonly DispatcherWorkerThread _controllerThread;
        /// <summary>
        /// Each deferrable behavior has its own pending-activation invoker, so each can be
        /// cancelled separately; the three-finger behavior is never deferred and has none.
        /// </summary>
        private readonly ThrottledInvoker _oneFingerDeferredInvoker;
        private readonly ThrottledInvoker _twoFingerDeferredInvoker;
        /// <summary>
        /// Null when no behavior is running; StateMachineOnStateChanged uses it to choose between
        /// the activation path and the deactivation path.
        /// </summary>
        private RunnableBase _currentBehavior = null;
        private bool _acquireTouchPad;
        /// <summary>
        /// True only for the one driver version matched in OnRun; it lets an exhausted two-finger
        /// gesture end the behavior and release the touchpad.
        /// </summary>
        private bool _stopScrollOnTwoFingerExhausted;
        /// <summary>
        /// Availability check for gaze scroll, created once here and evaluated again on every
        /// two-finger down.
        /// </summary>
        private readonly Func<bool> _isGazeScrollAvailable;

        public TouchpadBehaviorController(
            IUserSettings usersettings,
            ITouchpadService touchpadService,
            ITouchPadStateMachine stateMachine,
            OneFingerBehaviorActivator oneFingerBehaviorActivator,
            TwoFingerBehaviorActivator twoFingerBehaviorActivator,
            ThreeFingerBehaviorActivator threeFingerBehaviorActivator,
            ITimerFactory timerFactory,
            IAvailabilityController availabilityController) : base(snoozeHandler: null)
        {
            _usersettings = usersettings;
            _touchpadService = touchpadService;
            _stateMachine = stateMachine;
            _twoFingerBehaviorActivator = twoFingerBehaviorActivator;
            _threeFingerBehaviorActivator = threeFingerBehaviorActivator;
            _availabilityController = availabilityController;
            _oneFingerBehaviorActivator = oneFingerBehaviorActivator;

            _controllerThread = new DispatcherWorkerThread("Touchpad gesture thread", null);

            _oneFingerDeferredInvoker = new ThrottledInvoker(timerFactory);
            _twoFingerDeferredInvoker = new ThrottledInvoker(timerFactory);

            _isGazeScrollAvailable = _availabilityController.CreateIsEnabledFunc<TouchpadGazeScrollSettings>();
        }

        public event EventHandler AcquireTouchPadChanged;

        protected override string FeatureName { get; } = "Touchpad controller";

        public bool AcquireTouchPad
        {
            get => _acquireTouchPad;
            // Only a real change does anything, so the Synaptics calls and AcquireTouchPadChanged
            // happen once per transition; the event passes null as its arguments.
            set
            {
                if (_acquireTouchPad == value)
                {
                    return;
                }

                _acquireTouchPad = value;
                // Acquiring means taking gestures away from the Synaptics driver, so true turns
                // its gesture acquisition and recognition off and false turns them back on.
                if (_acquireTouchPad)
                {
                    TurnOffSynaptics();
                }
                else
                {
                    TurnOnSynaptics();
                }

                AcquireTouchPadChanged?.Invoke(this, null);
            }
        }

        protected override Task OnRun()
        {
            try
            {
                // With no device the controller subscribes to nothing, so no behavior can be
                // activated.
                var touchpadDevice = _touchpadService.Device;
                if (touchpadDevice != null)
                {
                    (touchpadDevice as IAcquireableTouchpadDevice)?.RegisterAcquirer(this);

                    // Registering as acquirer happens only for devices that support it, but the
                    // state subscription is made for any non-null device.
                    _stateMachine.StateChanged += StateMachineOnStateChanged;

                    if (touchpadDevice is ISynapticsTouchpadDevice touchpad)
                    {
                        var driverVersion = touchpad.TouchPadDriverVersion;
                        bool stopScrollOnTwoFingerExhausted;
                        // Any driver version other than the two listed leaves the flag false, and
                        // a non-Synaptics device leaves it at its earlier value.
                        switch (driverVersion)
                        {
                            case 0x13000C00: // 19.0.12.0
                                stopScrollOnTwoFingerExhausted = false;
                                break;
                            case 0x13020B00: // 19.2.11.0
                                stopScrollOnTwoFingerExhausted = true;
                                break;
                            default:
                                stopScrollOnTwoFingerExhausted = false;
                                break;
                        }
                        _stopScrollOnTwoFingerExhausted = stopScrollOnTwoFingerExhausted;
                    }
                }
            }
            catch (Exception e)
            {
                this.LogError("Could not start TouchpadBehaviorController", e);
                // The error is logged and then rethrown, so the caller of Run still sees the
                // failure.
                throw;
            }
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            this.LogDebug("TouchpadBehaviorController OnHalt");

            // Unsubscribing first keeps new transitions from starting a behavior during teardown.
            // The invoker resets then stop deferred activations from firing afterwards, and
            // setting AcquireTouchPad to false restores Synaptics gestures and raises the change
            // event if the touchpad was held.
            _stateMachine.StateChanged -= StateMachineOnStateChanged;
            AcquireTouchPad = false;
            _oneFingerDeferredInvoker.Reset();
            _twoFingerDeferredInvoker.Reset();
            DeactivateCurrentBehavior();
            return Task.CompletedTask;
        }

        private void StateMachineOnStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            if (_currentBehavior == null)
            {
                // && binds tighter than ||, so this reads as Exhausted, or Pristine not reached
                // from Exhausted; in either case a pending selection is abandoned and the touchpad
                // released. A Pristine reached from Exhausted goes to SelectBehaviorForActivation
                // instead, which has no branch for it and does nothing.
                if (e.NewState is ExhaustedState || e.NewState is PristineState && !(e.OldState is ExhaustedState))
                {
                    this.LogDebug("Regret selection");
                    if (_oneFingerDeferredInvoker.IsRunning)
                    {
                        this.LogDebug("Aborting one finger deferred");
                    }
                    _oneFingerDeferredInvoker.Reset();
                    if (_twoFingerDeferredInvoker.IsRunning)
                    {
                        this.LogDebug("Aborting two finger deferred");
                    }
                    _twoFingerDeferredInvoker.Reset();
                    AcquireTouchPad = false;
                }
                else
                {
                    SelectBehaviorForActivation(e.NewState);
                }
            }
            else
            {
                // While a behavior is running, every transition is judged only on whether it
                // should end that behavior.
                SelectBehaviorForDeactivation(e);
            }
        }

        private void SelectBehaviorForActivation(TouchPadStateBase newState)
        {
            // One finger is deferred whenever a two- or three-finger behavior is enabled, so a
            // second finger within the threshold can cancel it; otherwise it activates at once.
            if (newState is OneFingerDownState && _oneFingerBehaviorActivator.IsEnabled)
            {
                ActivateOrDeferBehavior(
                    ActivateOneFingerBehavior,
                    _twoFingerBehaviorActivator.IsEnabled || _threeFingerBehaviorActivator.IsEnabled,
                    _oneFingerDeferredInvoker);
            }
            else if (newState is TwoFingerDownState && _twoFingerBehaviorActivator.IsEnabled)
            {
                var isGesturesEnabled = _usersettings.Touchpad.GazeScroll.Enabled;
                var isEnabled = _isGazeScrollAvailable();
                // The touchpad is acquired only when the user setting and the availability check
                // both allow gaze scroll; the two-finger behavior is activated or deferred either
                // way.
                if (isGesturesEnabled && isEnabled)
                {
                    AcquireTouchPad = true;
                }
                if (_oneFingerDeferredInvoker.IsRunning)
                {
                    this.LogDebug("Aborting one finger deferred");
                }
                // A second finger landing supersedes any pending one-finger activation.
                _oneFingerDeferredInvoker.Reset();
                
                ActivateOrDeferBehavior(
                    ActivateTwoFingerBehavior,
                    _threeFingerBehaviorActivator.IsEnabled,
                    _twoFingerDeferredInvoker);
            }
            else if (newState is TwoFingerMovingState && _twoFingerBehaviorActivator.IsEnabled)
            {
                // Two fingers moving commits at once: the pending deferred activation is cancelled
                // and the two-finger behavior starts now, not after the delay.
                if (_twoFingerDeferredInvoker.IsRunning)
                {
                    this.LogDebug("Aborting two finger deferred");
                }
                _twoFingerDeferredInvoker.Reset();
                ActivateOrDeferBehavior(
                    ActivateTwoFingerBehavior,
                    false,
                    null);
            }
            else if (newState is ThreeFingerDownState)
            {
                // Because the enabled flag is assigned directly, a disabled three-finger behavior
                // releases a touchpad that two-finger down may have acquired.
                AcquireTouchPad = _threeFingerBehaviorActivator.IsEnabled;
                if (_oneFingerDeferredInvoker.IsRunning)
                {
                    this.LogDebug("Aborting one finger deferred");
                }
                _oneFingerDeferredInvoker.Reset();
                if (_twoFingerDeferredInvoker.IsRunning)
                {
                    this.LogDebug("Aborting two finger deferred");
                }
                _twoFingerDeferredInvoker.Reset();
                if (_threeFingerBehaviorActivator.IsEnabled)
                {
                    ActivateOrDeferBehavior(ActivateThreeFingerBehavior, defer: false, invoker: null);
                }
            }
        }

        private void ActivateOrDeferBehavior(Action action, bool defer, ThrottledInvoker invoker)
        {
            // With defer set, the action is handed to the invoker to run after
            // TransitionToMoreFingersThresholdMs unless a later Reset cancels it; invoker may be
            // null only when defer is false.
            if (defer)
            {
                this.LogDebug("Deferring behavior");
                invoker.Trigger(action, TransitionToMoreFingersThresholdMs, TriggerMethod.IgnoreIfAlreadyTriggered);
            }
            else
            {
                action();
            }
        }

        private void SelectBehaviorForDeactivation(TouchPadStateChangedEventArgs e)
        {
            // Each behavior type has its own ending transitions, and any branch that returns skips
            // the shared PristineState handling at the end.
            if (_currentBehavior is OneFingerBehaviorActivator)
            {
                if (e.NewState is ExhaustedState)
                {
                    if (_oneFingerDeferredInvoker.IsRunning)
                    {
                        this.LogDebug("Aborting one finger deferred");
                    }
                    _oneFingerDeferredInvoker.Reset();
                    DeactivateCurrentBehavior();
                    return;
                }
            }
            else if (_currentBehavior is TwoFingerBehaviorActivator)
            {
                // This branch has no return, so an exhausted two-finger gesture falls through to
                // the later checks, and neither ThreeFingerDownState nor PristineState matches
                // that state.
                if (_stopScrollOnTwoFingerExhausted && e.NewState is ExhaustedState)
                {
                    AcquireTouchPad = false;
                    if (_oneFingerDeferredInvoker.IsRunning)
                    {
                        this.LogDebug("Aborting one finger deferred");
                    }
                    _oneFingerDeferredInvoker.Reset();
                    if (_twoFingerDeferredInvoker.IsRunning)
                    {
                        this.LogDebug("Aborting two finger deferred");
                    }
                    _twoFingerDeferredInvoker.Reset();
                    DeactivateCurrentBehavior();
                }

                if (e.NewState is ThreeFingerDownState)
                {
                    // A third finger always halts the two-finger behavior, but the touchpad is
                    // released and deferrals cancelled only when the three-finger behavior is
                    // disabled.
                    if (!_threeFingerBehaviorActivator.IsEnabled)
                    {
                        AcquireTouchPad = false;
                        if (_oneFingerDeferredInvoker.IsRunning)
                        {
                            this.LogDebug("Aborting one finger deferred");
                        }
                        _oneFingerDeferredInvoker.Reset();
                        if (_twoFingerDeferredInvoker.IsRunning)
                        {
                            this.LogDebug("Aborting two finger deferred");
                        }
                        _twoFingerDeferredInvoker.Reset();
                    }
                    DeactivateCurrentBehavior();
                    return;
                }
            }
            else if (_currentBehavior is ThreeFingerBehaviorActivator && e.NewState is ExhaustedState)
            {
                DeactivateCurrentBehavior();
                return;
            }

            // Every behavior type whose own checks did not return reaches this point, so a return
            // to PristineState always releases the touchpad, cancels deferrals and halts the
            // current behavior.
            if (e.NewState is PristineState)
            {
                AcquireTouchPad = false;
                if (_oneFingerDeferredInvoker.IsRunning)
                {
                    this.LogDebug("Aborting one finger deferred");
                }
                _oneFingerDeferredInvoker.Reset();
                if (_twoFingerDeferredInvoker.IsRunning)
                {
                    this.LogDebug("Aborting two finger deferred");
                }
                _twoFingerDeferredInvoker.Reset();
                DeactivateCurrentBehavior();
            }
        }

        private void ActivateOneFingerBehavior()
        {
            this.LogDebug("Activate 1");
            ActivateBehavior(_oneFingerBehaviorActivator);
        }

        private void ActivateTwoFingerBehavior()
        {
            this.LogDebug("Activate 2");
            ActivateBehavior(_twoFingerBehaviorActivator);
        }

        private void ActivateThreeFingerBehavior()
        {
            this.LogDebug("Activate 3");
            ActivateBehavior(_threeFingerBehaviorActivator);
        }

        private void ActivateBehavior(RunnableBase behavior)
        {
            lock (_currentBehaviorLock)
            {
                // Only the first activation takes effect; another one while a behavior is current
                // is logged and dropped.
                if (_currentBehavior == null)
                {
                    _currentBehavior = behavior;
                    // Run is dispatched to the gesture thread instead of being called on the
                    // thread that raised the state change.
                    _controllerThread.Invoke(() => _currentBehavior.Run());
                }
                else
                {
                    this.LogWarning("Could not activate new behavior. Existing behavior was not completed.");
                }
            }
        }

        private void DeactivateCurrentBehavior()
        {
            lock (_currentBehaviorLock)
            {
                // ?. skips Halt when no behavior is current, so calling this with nothing running
                // only clears the field.
                _controllerThread.Invoke(() => _currentBehavior?.Halt());
                _currentBehavior = null;
            }
        }

        private void TurnOnSynaptics()
        {
            // Only Synaptics devices are touched; for any other device, acquiring or releasing
            // changes the flag and raises the event but nothing else.
            if (_touchpadService.Device is ISynapticsTouchpadDevice touchpadSynaptics)
            {
                touchpadSynaptics.TurnAcquireGesturesOn();
                touchpadSynaptics.TurnOnGestureRecognition();
            }
        }

        private void TurnOffSynaptics()
        {
            if (_touchpadService.Device is ISynapticsTouchpadDevice touchpadSynaptics)
            {
                touchpadSynaptics.TurnAcquireGesturesOff();
                touchpadSynaptics.TurnOffGestureRecognition();
            }
        }
    }
}
