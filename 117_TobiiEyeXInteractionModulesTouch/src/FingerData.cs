/*
 * Holds one immutable touchpad finger sample. It keeps the current and previous positions with
 * their timestamps, the finger's index, and its finger and button states decoded from raw
 * integers. It also stores the movement between the two positions. FingerGroup bundles these
 * samples, and GestureDetector reads their positions.
 */
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Modules.TouchPad
{
    public struct FingerData
    {
        /// <summary>
        /// True only for instances built by the constructor. default(FingerData), such as
        /// FirstOrDefault returns on an empty array, reads false.
        /// </summary>
        private readonly bool _isValid;

        private readonly Vector2 _position;
        private readonly double _positionTimestamp;
        private readonly Vector2 _previousPosition;
        private readonly double _previousPositionTimestamp;

        private readonly int _fingerIndex;
        private readonly SynapticsFingerState _fingerState;
        private readonly Vector2 _delta;
        private readonly SynapticsButtonState _buttonState;

        public FingerData(TimestampedVector2 position, TimestampedVector2 previousPosition, int fingerIndex, int fingerState, int buttonState)
        {
            _isValid = true;
            _position = position.Vector2;
            _positionTimestamp = position.Timestamp;
            _previousPosition = previousPosition.Vector2;
            _previousPositionTimestamp = previousPosition.Timestamp;

            _fingerIndex = fingerIndex;
            _fingerState = new SynapticsFingerState(fingerState);
            _buttonState = new SynapticsButtonState(buttonState);
            // Computed once from the two positions, so Delta is current minus previous. For
            // example, (0.30, 0.5) after (0.25, 0.5) gives (0.05, 0).
            _delta = _position - _previousPosition;
        }

        public bool IsValid { get { return _isValid; } }

        public double Timestamp { get { return _positionTimestamp; } }

        public Vector2 Position { get { return _position; } }

        public Vector2 Delta { get { return _delta; } }

        public Vector2 PreviousPosition { get { return _previousPosition; } }

        public double PreviousTimestamp { get { return _previousPositionTimestamp; } }

        public int FingerIndex { get { return _fingerIndex; } }

        public SynapticsFingerState FingerState { get { return _fingerState; } }

        public SynapticsButtonState ButtonState { get { return _buttonState; } }
    }
}
