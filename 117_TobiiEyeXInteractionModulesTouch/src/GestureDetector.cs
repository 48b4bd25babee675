/*
 * Classifies two-finger touchpad movement as a scroll or a pinch and raises OnNewGesture when the
 * classification changes. Running the detector resets its state and subscribes to the touchpad's
 * Moved event; halting unsubscribes. Each event with exactly two fingers down is compared against
 * the positions recorded on the first such event of the run. The current positions first pass
 * through an exponential smoothing filter.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public class GestureDetector : RunnableBase, IGestureDetector
    {
        private readonly ITouchpadEvents _touchpadEvents;

        /// <summary>
        /// Set on the first two-finger event after OnRun and cleared only by the next OnRun, so the
        /// start positions persist for the whole run.
        /// </summary>
        private bool _hasSavedFingerStartPositions = false;
        private Vector2 _fingerAStartPosition;
        private Vector2 _fingerBStartPosition;
        private GestureType _latestInvokedGesture;

        private Vector2 _smoothMemoryA;
        private Vector2 _smoothMemoryB;

        public event EventHandler<GenericEventArgs<GestureType>> OnNewGesture = (a, b) => { };

        public GestureDetector(ITouchpadEvents touchpadEvents)
        {
            _touchpadEvents = touchpadEvents;
        }

        protected override string FeatureName { get { return "Gesture detector"; } }

        /// <summary>
        /// Positions are compared in the touchpad's coordinate units. Example: A moves (0.40,
        /// 0.5)→(0.35, 0.5) and B moves (0.60, 0.5)→(0.65, 0.5). Each travels 0.05, separation
        /// grows 0.2→0.3 (change 0.1) and the directions are 180° apart, so the result is Pinch. If
        /// both instead move down by 0.05, separation is unchanged and the angle is 0°, so the
        /// result is Scroll.
        /// </summary>
        public static GestureType DetectGestureFromMovement(Vector2 fingerAStartPosition, Vector2 fingerBStartPosition, Vector2 fingerAPosition, Vector2 fingerBPosition)
        {
            var fingerATravelDistance = Vector2.Distance(fingerAStartPosition, fingerAPosition);
            var fingerBTravelDistance = Vector2.Distance(fingerBStartPosition, fingerBPosition);
            // Both fingers must have travelled at least 0.025 before anything is classified; until
            // then the result is Unknown.
            if (fingerATravelDistance < 0.025 || fingerBTravelDistance < 0.025)
            {
                return GestureType.Unknown;
            }

            var startSeparation = Vector2.Distance(fingerAStartPosition, fingerBStartPosition);
            var endSeparation = Vector2.Distance(fingerAPosition, fingerBPosition);
            var separationChange = Math.Abs(startSeparation - endSeparation);

            var fingerADirection = (fingerAPosition - fingerAStartPosition);
            var fingerBDirection = (fingerBPosition - fingerBStartPosition);
            fingerADirection.Normalize();
            fingerBDirection.Normalize();
            // Angle between the two travel directions in degrees, from 0 when parallel to 180 when
            // opposite.
            var directionAngle = Math.Acos(Vector2.Dot(fingerADirection, fingerBDirection)) / Math.PI * 180;

            if (separationChange > 0.04 && directionAngle > 70)
            {
                return GestureType.Pinch;
            }

            return GestureType.Scroll;
        }

        protected override Task OnHalt()
        {
            _touchpadEvents.Moved -= TouchpadOnMoved;
            return Task.CompletedTask;
        }

        protected override Task OnRun()
        {
            _latestInvokedGesture = GestureType.Unknown;
            _hasSavedFingerStartPositions = false;

            _touchpadEvents.Moved += TouchpadOnMoved;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Exponential moving average that keeps 40% of the new value. With memory 0 and input 1 it
        /// yields 0.4, then 0.64, then 0.784.
        /// </summary>
        private static Vector2 Smooth(Vector2 value, ref Vector2 memory)
        {
            const double amount = 0.4;
            memory = amount * value + (1.0 - amount) * memory;
            return memory;
        }

        private void TouchpadOnMoved(object sender, TouchpadMoveEventArgs e)
        {
            if (e.Fingers.FingersDownCount != 2)
            {
                return; // We are only looking for two-finger gestures, nothing to see here.
            }

            if (!_hasSavedFingerStartPositions)
            {
                _hasSavedFingerStartPositions = true;
                _fingerAStartPosition = e.Fingers[0].Position;
                _fingerBStartPosition = e.Fingers[1].Position;
                // Seeding the filter memory with the start positions makes the first smoothed
                // value equal the start position, so the first event never shows travel.
                _smoothMemoryA = _fingerAStartPosition;
                _smoothMemoryB = _fingerBStartPosition;
            }

            var fingerAPosition = Smooth(e.Fingers[0].Position, ref _smoothMemoryA);
            var fingerBPosition = Smooth(e.Fingers[1].Position, ref _smoothMemoryB);

            var gesture = DetectGestureFromMovement(_fingerAStartPosition, _fingerBStartPosition, fingerAPosition, fingerBPosition);

            // Only changes are reported. Because OnRun resets this to Unknown, Unknown results at
            // the start of a run do not fire the event.
            if (_latestInvokedGesture == gesture)
            {
                return;
            }

            _latestInvokedGesture = gesture;
            OnNewGesture(this, new GenericEventArgs<GestureType>(gesture));
        }
    }
}
