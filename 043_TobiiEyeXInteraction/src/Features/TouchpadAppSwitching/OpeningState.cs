/*
 * Fade-in state after a three-finger move starts: the switcher is opened with gaze disabled, and
 * finger movement decides whether it fully opens. A sustained upward drag within 45 degrees of
 * straight up jumps to OpenState. Otherwise accumulated vertical movement sets the opacity, and
 * opacity over 0.9 also moves to OpenState. Lifting the fingers before that closes it.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Modules.AppSwitcher;
using Tobii.EyeX.Interaction.Modules.TouchPad;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

namespace Tobii.EyeX.Interaction.Features.TouchpadAppSwitching
{
    public class OpeningState : IAppSwitcherTouchpadState
    {
        public OpeningState(IAppSwitcherTouchpadStateFactory appSwitcherTouchpadStateFactory, AppSwitcherModule appSwitcherModule)
        {
            _appSwitcherTouchpadStateFactory = appSwitcherTouchpadStateFactory;
            _appSwitcherModule = appSwitcherModule;
            _dragDetector = new MovementAggregator();

            _appSwitcherModule.Open(false);
            _appSwitcherModule.SetGazeEnabled(false);
        }

        public IAppSwitcherTouchpadState OnTouchpadMoved(TouchpadMoveEventArgs e)
        {
            // Every move is buffered, even stationary ones, so the aggregator sees the full timing
            // history.
            _dragDetector.AdvanceBuffer(new TimestampedVector2(e.FirstFinger.Delta, e.FirstFinger.Timestamp));

            // Check whether the three fingers moved
            if (!e.Fingers.AnyFingerHasMotion)
            {
                return this;
            }

            // Uses a smaller second argument than OpenState's closing check.
            MovementResult movementResult = _dragDetector.AggregateMovementEvents(750, 0.002, 0.1);
            if (!movementResult.IsValid)
            {
                return this;
            }

            // Fingers moved upwards for a long time
            if (movementResult.DeltaTime >= RequiredTimeForDrag && movementResult.IsDirectionCloseToReferenceDirection(SimpleDirection.Up, 45.0))
            {
                // Directly move to the NextState
                return _appSwitcherTouchpadStateFactory.Create<OpenState>();
            }

            // Moving down closes the app switcher
            _yRelative += e.FirstFinger.Delta.Y;
            // The floor of -0.02 keeps an earlier downward move from delaying reopening much: from
            // -0.02, a further +0.11 reaches the 0.09 needed for opacity over 0.9.
            _yRelative = MathHelper.Clamp(_yRelative, -0.02, 0.1);

            // Example: Y steps of 0.03, 0.03 and 0.04 reach 0.1, giving opacity 1.0, which moves
            // to OpenState; at Y = 0.05, opacity is 0.5.
            double opacity = Math.Min(1, _yRelative/0.1);
            if (opacity > 0.9)
            {
                return _appSwitcherTouchpadStateFactory.Create<OpenState>();
            }

            // Negative Y would give negative opacity, down to -0.2, so it is floored at 0 before
            // being applied.
            _appSwitcherModule.SetOpacity(Math.Max(0, opacity));

            return this;
        }

        public IAppSwitcherTouchpadState OnTouchPadStateChanged(TouchPadStateChangedEventArgs e)
        {
            if (e.NewState is PristineState)
            {
                // Releasing before the switcher is fully open cancels it; ClosedState's
                // constructor closes the switcher.
                return _appSwitcherTouchpadStateFactory.Create<ClosedState>();
            }
            return this;
        }

        private const int RequiredTimeForDrag = 150;
        private double _yRelative = 0;

        private readonly IAppSwitcherTouchpadStateFactory _appSwitcherTouchpadStateFactory;
        readonly AppSwitcherModule _appSwitcherModule;
        readonly MovementAggregator _dragDetector;
    }
}
