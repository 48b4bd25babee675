/*
 * Drives the app switcher from three-finger touchpad gestures. While running, each start of a
 * three-finger movement opens the switcher invisibly and subscribes to touchpad moves and taps. An
 * upward drag then fades it in, and ending the gesture either activates or closes it. A short
 * gesture instead pins it open, after which taps activate and the touchpad is claimed through
 * AcquireTouchPad. The internal state only returns to Default through Reset, which runs when the
 * switcher closes or the feature halts; all handlers share one lock.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Modules.AppSwitcher;
using Tobii.EyeX.Interaction.Modules.TouchPad;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Features
{
    public class AppSwitcherTouchPad : RunnableBase, IAcquireTouchPad, IKnowIfRunning
    {
        /// <summary>
        /// Minimum aggregated drag duration before an upward movement counts toward opening the
        /// switcher; compared against the aggregator's DeltaTime.
        /// </summary>
        private const int RequiredTimeForDrag = 150; //ms

        private enum InternalState
        {
            Default,
            OpenState
        }

        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private readonly AppSwitcherModule _appSwitcherModule;
        private readonly ITouchpad _touchpad;

        private double _yRelative;
        private bool _passedOpeningInertia;
        /// <summary>
        /// Timestamp of the latest three-finger start, used to tell a short gesture from a drag
        /// when it ends.
        /// </summary>
        private double _onGestureBegin;
        private MovementAggregator _dragDetector;

        private bool _acquireTouchpad;

        private readonly object _lock = new object();

        private InternalState _internalState;

        public event EventHandler AcquireTouchPadChanged = delegate { };

        public AppSwitcherTouchPad(ITouchPadStateMachine touchPadStateMachine, AppSwitcherModule appSwitcherModule, ITouchpad touchpad)
        {
            _touchPadStateMachine = touchPadStateMachine;
            _appSwitcherModule = appSwitcherModule;
            _touchpad = touchpad;
            // Registered at construction rather than in OnRun, so the touchpad knows this acquirer
            // even while the feature is halted.
            _touchpad.RegisterAcquirer(this);
        }

        public bool AcquireTouchPad
        {
            get { return _acquireTouchpad; }
            set
            {
                // Raises AcquireTouchPadChanged only on a real change, so repeated false
                // assignments from Reset and OnHalt stay silent.
                if (value == _acquireTouchpad)
                {
                    return;
                }

                _acquireTouchpad = value;
                AcquireTouchPadChanged(this, null);
            }
        }

        protected override void OnRun()
        {
            _touchPadStateMachine.StateChanged += OnTouchPadStateChanged;
            AcquireTouchPad = false;
            // A fresh aggregator per run; OnHalt drops it, so move handling relies on OnRun having
            // happened.
            _dragDetector = new MovementAggregator();
            _appSwitcherModule.AppSwitcherCloseEvent += AppSwitcherClosed;
        }

        protected override void OnHalt()
        {
            _touchPadStateMachine.StateChanged -= OnTouchPadStateChanged;
            _appSwitcherModule.AppSwitcherCloseEvent -= AppSwitcherClosed;
            Reset();
            AcquireTouchPad = false;
            _dragDetector = null;
        }

        private void AppSwitcherClosed(object sender, EventArgs e)
        {
            Reset();
        }

        private void Reset()
        {
            _passedOpeningInertia = false;
            _yRelative = 0;
            // Unsubscribing here means moves and taps are only handled between a three-finger
            // start and the next close or halt.
            _touchpad.Tapped -= OnTouchpadTapped;
            _touchpad.Moved -= OnTouchpadMoved;
            _internalState = InternalState.Default;
            AcquireTouchPad = false;
        }

        private void OnTouchPadStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            lock (_lock)
            {
                if (e.NewState is ThreeFingerMovingState)
                {
                    switch (_internalState)
                    {
                        case InternalState.Default:
                        case InternalState.OpenState:
                            _onGestureBegin = e.Timestamp;
                            // Removing before adding keeps exactly one subscription each, since a
                            // new gesture can start while the previous ones are still attached.
                            _touchpad.Moved -= OnTouchpadMoved;
                            _touchpad.Tapped -= OnTouchpadTapped;
                            _touchpad.Moved += OnTouchpadMoved;
                            _touchpad.Tapped += OnTouchpadTapped;
                            _appSwitcherModule.Open();
                            // Opened fully transparent and without gaze, so nothing shows until
                            // the upward drag raises the opacity.
                            _appSwitcherModule.SetOpacity(0);
                            _appSwitcherModule.SetGazeEnabled(false);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("Invalid state: " + _internalState);
                    }
                }

                else if (e.OldState is ThreeFingerMovingState)
                {
                    // A gesture ending within 500 timestamp units of its start counts as a quick
                    // swipe and pins the switcher open; longer ones keep the Default handling.
                    if (e.Timestamp - _onGestureBegin < 500)
                    {
                        _internalState = InternalState.OpenState;
                        this.LogDebug("AppSwitcherTouchpad entering the Open App Switcher state");
                    }

                    switch (_internalState)
                    {
                        case InternalState.Default:
                            // After a drag, the switcher activates the selection if it became
                            // visible enough, otherwise it closes.
                            var appSwitcherHighVisibility = _appSwitcherModule.HasAppSwitcherHighVisibility();
                            if (appSwitcherHighVisibility)
                            {
                                _appSwitcherModule.Activate();
                            }
                            else
                            {
                                _appSwitcherModule.Close();
                            }
                            break;
                        case InternalState.OpenState:
                            _appSwitcherModule.SetOpacity(1);
                            _appSwitcherModule.SetGazeEnabled(true);
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("Invalid state: " + _internalState);
                    }
                }

                // Checked separately from the branches above, so a transition from three-finger
                // movement straight to Pristine runs both.
                if (e.NewState is PristineState)
                {
                    switch (_internalState)
                    {
                        case InternalState.Default:
                            break;
                        case InternalState.OpenState:
                            // Only once the fingers are lifted in the pinned state does this claim
                            // the touchpad.
                            AcquireTouchPad = true;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException("Invalid state: " + _internalState);
                    }
                }
            }
        }

        private void OnTouchpadTapped(object sender, EventArgs eventArgs)
        {
            lock (_lock)
            {
                switch (_internalState)
                {
                    case InternalState.Default:
                        break;
                    case InternalState.OpenState:
                        _appSwitcherModule.Activate();
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Invalid state: " + _internalState);
                }
            }
        }

        private void OnTouchpadMoved(object sender, TouchpadMoveEventArgs e)
        {
            lock (_lock)
            {
                switch (_internalState)
                {
                    case InternalState.Default:
                        // Until the inertia test passes, movements only feed the aggregator and do
                        // not change opacity.
                        if (!_passedOpeningInertia)
                        {
                            _dragDetector.AdvanceBuffer(
                                new TimestampedVector2(
                                    new Vector2(e.Fingers[0].NormalizedXDelta, e.Fingers[0].NormalizedYDelta)
                                        .ToOldVector2(), e.Fingers[0].TimeStamp));

                            var result = _dragDetector.AggregateMovementEvents(750, 0.002, 0.1);

                            if (!result.IsValid)
                            {
                                return;
                            }

                            // Passes once the aggregated movement lasted at least 150 and points
                            // within 45 degrees of up; the event that passes also adds its own
                            // delta below.
                            if (result.DeltaTime >= RequiredTimeForDrag && result.IsDirectionCloseToReferenceDirection(SimpleDirection.Up, 45))
                            {
                                _passedOpeningInertia = true;
                                this.LogDebug("App Switcher touchpad passed inertia test!");
                            }
                            else
                            {
                                return;
                            }
                        }

                        _yRelative += e.Fingers[0].NormalizedYDelta;
                        // Example: _yRelative 0.095 gives visibility 0.95, so opacity 0.95 with
                        // gaze on; a value of -0.01 gives -0.1, shown as opacity 0 with gaze off.
                        // The clamp caps how far down the value can sink, so a later upward move
                        // recovers quickly.
                        _yRelative = MathHelper.Clamp(_yRelative, -0.02, 0.1);
                        var appVisibility = Math.Min(1, _yRelative/0.1);
                        _appSwitcherModule.SetOpacity(Math.Max(0, appVisibility));
                        _appSwitcherModule.SetGazeEnabled(appVisibility > 0.9);
                        break;
                    case InternalState.OpenState:
                        // In the pinned state, moves only reassert full visibility and gaze.
                        _appSwitcherModule.SetOpacity(1);
                        _appSwitcherModule.SetGazeEnabled(true);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("Invalid state: " + _internalState);
                }
            }
        }
    }
}
