/*
 * Fully shown state: the switcher is opaque with gaze enabled, and the open time is recorded. Each
 * move is fed to a movement aggregator. A confident, sustained downward drag within 45 degrees of
 * straight down moves to ClosingState. On lifting the fingers, it activates the selection if it
 * has been open longer than 500 ms, and otherwise moves to StayOpenState so the switcher remains
 * open for a tap.
 */
#region

using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Common.Timing;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Modules.AppSwitcher;
using Tobii.EyeX.Interaction.Modules.TouchPad;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;

#endregion

namespace Tobii.EyeX.Interaction.Features.TouchpadAppSwitching
{
    public class OpenState : IAppSwitcherTouchpadState
    {
        public OpenState(
            IAppSwitcherTouchpadStateFactory appSwitcherTouchpadStateFactory,
            AppSwitcherModule appSwitcherModule,
            ITimestamper timestamper)
        {
            _appSwitcherTouchpadStateFactory = appSwitcherTouchpadStateFactory;
            _appSwitcherModule = appSwitcherModule;
            _timestamper = timestamper;
            _dragDetector = new MovementAggregator();

            _appSwitcherModule.SetOpacity(1);
            _appSwitcherModule.SetGazeEnabled(true);

            _openTime = _timestamper.GetTimestampMs();
        }

        public IAppSwitcherTouchpadState OnTouchpadMoved(TouchpadMoveEventArgs e)
        {
            // Every move is buffered, even stationary ones, so the aggregator's history keeps the
            // true timing of samples.
            _dragDetector.AdvanceBuffer(new TimestampedVector2(e.FirstFinger.Delta, e.FirstFinger.Timestamp));

            // Check whether the three fingers moved
            if (!e.Fingers.AnyFingerHasMotion)
            {
                return this;
            }

            // The threshold arguments differ from OpeningState's, so opening and closing drags are
            // judged differently.
            MovementResult movementResult = _dragDetector.AggregateMovementEvents(750, 0.005, 0.1);
            if (!movementResult.IsValid)
            {
                return this;
            }

            // Only trigger state change if the movement confidence is high (an intentional gesture)
            if (movementResult.Confidence >= 0.9)
            {
                // Fingers moved down for a long time
                if (movementResult.DeltaTime >= RequiredTimeForDrag && movementResult.IsDirectionCloseToReferenceDirection(SimpleDirection.Down, 45.0))
                {
                    return _appSwitcherTouchpadStateFactory.Create<ClosingState>();
                }
            }

            return this;
        }

        public IAppSwitcherTouchpadState OnTouchPadStateChanged(TouchPadStateChangedEventArgs e)
        {
            // Pristine means the fingers were lifted and the gesture ended.
            if (e.NewState is PristineState)
            {
                // Example: lifting 300 ms after opening goes to StayOpen, and 800 ms activates;
                // exactly 500 ms counts as quick, since the test is strictly greater.
                if (_timestamper.DeltaTime(_openTime) > MinimumTimeForActivateOnReleaseMs)
                {
                    // After activating, this state object is kept; closing is left to the
                    // switcher-closed event handled by AppSwitcherTouchPad.
                    _appSwitcherModule.Activate();
                }
                else
                {
                    return _appSwitcherTouchpadStateFactory.Create<StayOpenState>();
                }
            }
            return this;
        }

        private const int MinimumTimeForActivateOnReleaseMs = 500;
        private const int RequiredTimeForDrag = 150;

        private readonly IAppSwitcherTouchpadStateFactory _appSwitcherTouchpadStateFactory;
        private readonly AppSwitcherModule _appSwitcherModule;
        private readonly ITimestamper _timestamper;
        private readonly MovementAggregator _dragDetector;
        /// <summary>
        /// Captured once in the constructor, so the release timing measures from entry into this
        /// state.
        /// </summary>
        private readonly double _openTime;
    }
}
