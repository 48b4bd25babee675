/*
 * Starts the gaze scroll or pinch behavior when the gesture detector reports a two-finger gesture.
 * Running the activator subscribes to OnNewGesture and runs the detector. On a recognised, enabled
 * gesture it records the target through the validator, halts the detector and runs the matching
 * behavior, remembering which one is active. Halting unsubscribes, halts the detector and stops
 * whichever behavior is running. It also exposes a ConcealMouse flag to the cursor conceal manager
 * it registers with.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors;
using Tobii.EyeX.Interaction.Modules.TouchPad.Extensions;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class TwoFingerBehaviorActivator : RunnableBase, IConcealMouse, IBehaviorActivator
    {
        private readonly IGestureDetector _gestureDetector;
        private readonly ITouchpadGazeScrollBehavior _scrollBehavior;
        private readonly ITouchpadPinchBehavior _pinchBehavior;
        private readonly ITwoFingerBehaviorValidator _behaviorValidator;

        /// <summary>
        /// Which behavior is currently running; HaltRunningBehavior uses it to decide what to stop
        /// and then resets it to Unknown.
        /// </summary>
        private TwoFingerBehavior _runningBehavior = TwoFingerBehavior.Unknown;
        private bool _concealMouse = false;

        public event EventHandler ConcealMouseChanged = (a, b) => { };

        public TwoFingerBehaviorActivator(IGestureDetector gestureDetector, ICursorConcealManager cursorConcealManager, ITwoFingerBehaviorValidator behaviorValidator, ITouchPadBehaviorFactory behaviorFactory)
        {
            _gestureDetector = gestureDetector;
            _behaviorValidator = behaviorValidator;
            // Registration happens once in the constructor, whether or not the activator is
            // running.
            cursorConcealManager.Register(this);

            // Both behaviors are created up front and reused across runs.
            _scrollBehavior = behaviorFactory.Create<ITouchpadGazeScrollBehavior>();
            _pinchBehavior = behaviorFactory.Create<ITouchpadPinchBehavior>();
        }

        protected override string FeatureName
        {
            get { return "Two finger activator"; }
        }

        public string Name
        {
            get { return FeatureName; }
        }

        /// <summary>
        /// True if at least one of scroll or pinch is enabled according to the validator.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _behaviorValidator.BehaviorEnabled(TwoFingerBehavior.Scroll) ||
                       _behaviorValidator.BehaviorEnabled(TwoFingerBehavior.Pinch);
            }
        }

        private void HandleGesture(object sender, GenericEventArgs<GestureType> eventArgs)
        {
            var gesture = eventArgs.Value;
            this.LogDebug(string.Format("Received gesture {0}", gesture));
            var twoFingerBehavior = gesture.ToTwoFingerBehavior();
            // A disabled behavior halts the detector, so no further gestures are handled until the
            // activator is halted and run again.
            if (!_behaviorValidator.BehaviorEnabled(twoFingerBehavior))
            {
                this.LogDebug(string.Format("Detected {0} but behavior is not turned on.", twoFingerBehavior));
                _gestureDetector.Halt();
                return;
            }

            // Records the injection point and target window before a behavior starts, since the
            // behaviors are initialised with this validator.
            _behaviorValidator.ValidateFor(twoFingerBehavior);

            // Once a gesture is classified, detection stops, so only one behavior starts per run
            // of the activator.
            if (gesture != GestureType.Unknown)
            {
                _gestureDetector.Halt();
            }

            switch (gesture)
            {
                case GestureType.Scroll:
                    RunScrollBehavior();
                    break;
                case GestureType.Pinch:
                    RunPinchBehavior();
                    break;
                default:
                    return;
            }
        }

        private void HaltRunningBehavior()
        {
            switch (_runningBehavior)
            {
                case TwoFingerBehavior.Scroll:
                    _scrollBehavior.Halt();
                    break;
                case TwoFingerBehavior.Pinch:
                    HaltPinchBehavior();
                    break;
                case TwoFingerBehavior.Unknown:
                    break;
            }
            // Cleared in every case, so a second halt stops nothing.
            _runningBehavior = TwoFingerBehavior.Unknown;
        }

        private void RunPinchBehavior()
        {
            // Init precedes Run so the behavior is handed the validator after ValidateFor has just
            // updated it.
            _pinchBehavior.Init(_behaviorValidator);
            _pinchBehavior.Run();
            _runningBehavior = TwoFingerBehavior.Pinch;
        }

        private void RunScrollBehavior()
        {
            _scrollBehavior.Init(_behaviorValidator);
            _scrollBehavior.Run();
            _runningBehavior = TwoFingerBehavior.Scroll;
        }

        private void HaltPinchBehavior()
        {
            _pinchBehavior.Halt();
        }

        protected override Task OnRun()
        {
            _gestureDetector.OnNewGesture += HandleGesture;
            _gestureDetector.Run();
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _gestureDetector.OnNewGesture -= HandleGesture;
            // The handler is detached before the detector is halted and the behavior stopped, so
            // this activator no longer reacts to the detector's gestures during the shutdown.
            _gestureDetector.Halt();
            HaltRunningBehavior();
            return Task.CompletedTask;
        }

        public bool ConcealMouse
        {
            get { return _concealMouse; }
            set
            {
                // The event fires only on an actual change, with null event arguments.
                if (_concealMouse == value)
                {
                    return;
                }

                _concealMouse = value;
                ConcealMouseChanged(this, null);
            }
        }
    }
}
