/*
 * Tracks a staged gaze calibration: the active stage, the point being calibrated, the point the
 * gaze is on, and whether focus strayed while a point was being recorded. Proceed moves through
 * Init, a one-point stage, two three-point stages, and back to Init. A guest calibration treats
 * the second stage as the last, and the caller ends the run with SetCalibrationCompleted. Each
 * point runs StartCalibrating, then gaze updates through SetFocusedPoint or UserIsNotPresent, then
 * StopCalibratingDot. AbortCalibration blocks Proceed until StartCalibrating or ResetAbortedState
 * clears the flag.
 */
using Tobii.Experience.Logging.Abstractions;
using System;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Configuration.Common.Calibration.PopCalibration
{
    public class CalibrationStateManager
    {
        private readonly bool _isGuestCalibration;

        private CalibrationState _currentState;
        private CalibrationPoint[] _calibrationPoints;
        private int _calibrationPointIndex;
        private double _lastTimestampFocus;
        private int _focusedIndex;
        private bool _targetAnimationFinished;
        private bool _aborted;

        public CalibrationStateManager(bool isGuestCalibration, CalibrationPoint[] calibrationPoints)
        {
            _isGuestCalibration = isGuestCalibration;
            _currentState = CalibrationState.Init;
            _lastTimestampFocus = 0;

            // Seven default points in normalized coordinates, centre first. Stages read index 0,
            // then 1 to 3, then 4 to 6, so a supplied array shorter than seven throws
            // IndexOutOfRangeException when the third stage's points are read.
            if (calibrationPoints == null)
            {
                _calibrationPoints = new[]
                {
                    new CalibrationPoint(new Vector2(0.5, 0.5)),
                    new CalibrationPoint(new Vector2(0.1, 0.9)),
                    new CalibrationPoint(new Vector2(0.5, 0.1)),
                    new CalibrationPoint(new Vector2(0.9, 0.9)),
                    new CalibrationPoint(new Vector2(0.1, 0.1)),
                    new CalibrationPoint(new Vector2(0.5, 0.9)),
                    new CalibrationPoint(new Vector2(0.9, 0.1))
                };
            }
            else
            {
                _calibrationPoints = calibrationPoints;
            }

            // Leaves the manager with no point being calibrated and no focused point (-1).
            StopCalibratingDot();
        }

        public CalibrationState CurrentState { get { return _currentState; } }

        public int CalibrationPointIndex { get { return _calibrationPointIndex; } }

        public bool IsCalibrating { get; private set; }

        public bool FocusChangedDuringCalibration { get; private set; }

        public bool IsInSinglePointCalibration { get { return _currentState == CalibrationState.FirstCalibrationSinglePoint; } }

        public bool IsInInitState { get { return _currentState == CalibrationState.Init; } }

        /// <summary>
        /// Stays false until TransitionAnimationFinished is called, and becomes false again after
        /// each TransitionAnimationInitiated.
        /// </summary>
        public bool IsReadyToCalibrate { get { return _currentState != CalibrationState.Init && _currentState != CalibrationState.Completed && _targetAnimationFinished; } }

        public bool IsCurrentStateTheLast { get { return _currentState == CalibrationState.ThirdCalibrationThreePoints || (_isGuestCalibration && _currentState == CalibrationState.SecondCalibrationThreePoints); } }

        public bool IsCompleted { get { return _currentState == CalibrationState.Completed; } }

        public int FocusedIndex { get { return _focusedIndex; } }

        public bool Aborted { get { return _aborted; } }

        /// <summary>
        /// The class does not override GetHashCode, so this compares against the default object
        /// hash of this instance.
        /// </summary>
        public bool VerifyHashCode(int hash)
        {
            return GetHashCode() == hash;
        }

        public CalibrationPoint[] GetCalibrationPoints()
        {
            return GetPointsForState(_currentState);
        }

        /// <summary>
        /// A guest run returns the three second-stage points; any other run returns those plus the
        /// three third-stage points, six in all.
        /// </summary>
        public CalibrationPoint[] GetAllCalibrationPoints()
        {
            if (_isGuestCalibration)
            {
                return GetPointsForState(CalibrationState.SecondCalibrationThreePoints);
            }
            else
            {
                return GetPointsForState(CalibrationState.SecondCalibrationThreePoints).Concat(
                    GetPointsForState(CalibrationState.ThirdCalibrationThreePoints)).ToArray();
            }
        }

        /// <summary>
        /// Ignores guest mode and completion: after the third stage or Completed it wraps to Init,
        /// so callers check IsCurrentStateTheLast first.
        /// </summary>
        public bool Proceed()
        {
            if (_aborted)
                return false;

            _currentState = GetNextState(_currentState);

            return true;
        }

        public void SetFocusedPoint(int index, double timestamp)
        {
            _focusedIndex = index;
            _lastTimestampFocus = timestamp;

            // Marks a stray only once per point, and only for a real index (> -1) that differs
            // from the point being calibrated. The -1 set by UserIsNotPresent does not count here.
            if (IsCalibrating && !FocusChangedDuringCalibration && _focusedIndex != _calibrationPointIndex && _focusedIndex > -1)
            {
                this.LogInfo("Focused changed during calibration!");
                FocusChangedDuringCalibration = true;
            }
        }

        public void UserIsNotPresent()
        {
            _focusedIndex = -1;
            _lastTimestampFocus = 0;

            // While a point is being calibrated, absence always counts as a stray, whatever point
            // was focused.
            if (IsCalibrating && !FocusChangedDuringCalibration)
            {
                this.LogInfo("User is no longer present");
                FocusChangedDuringCalibration = true;
            }
        }

        public void StartCalibrating(int index)
        {
            this.LogInfo($"Starting calibration of index {index}");

            FocusChangedDuringCalibration = false;
            IsCalibrating = true;
            // Starting a point clears any earlier abort, so Proceed works again.
            _aborted = false;
            _calibrationPointIndex = index;
        }

        public void StopCalibratingDot()
        {
            this.LogInfo($"Stopping calibration of index {_calibrationPointIndex}");

            // The flag is read before it is cleared below. After a stray the focused index is
            // kept; otherwise it is reset to -1.
            if (!FocusChangedDuringCalibration)
            {
                _focusedIndex = -1;
            }
            IsCalibrating = false;
            FocusChangedDuringCalibration = false;
            _calibrationPointIndex = -3;
        }

        public void AbortCalibration()
        {
            _aborted = true;
            StopCalibratingDot();
        }

        public void ResetAbortedState()
        {
            _aborted = false;
            _currentState = CalibrationState.Init;
        }

        public void SetCalibrationCompleted()
        {
            _currentState = CalibrationState.Completed;
            StopCalibratingDot();
        }
        
        public void TransitionAnimationFinished()
        {
            _targetAnimationFinished = true;
        }

        public void TransitionAnimationInitiated()
        {
            _targetAnimationFinished = false;
        }
        
        /// <summary>
        /// Units follow the timestamps passed in. If the last focus was at 1000, now = 1150 gives
        /// false and 1151 gives true. After UserIsNotPresent the timestamp is 0, so any now above
        /// 150 is true.
        /// </summary>
        public bool WouldItBeSuitableToChange(double now)
        {
            return now - _lastTimestampFocus > 150;
        }

        private static CalibrationState GetNextState(CalibrationState currentState)
        {
            switch (currentState)
            {
                case CalibrationState.Init:
                    return CalibrationState.FirstCalibrationSinglePoint;
                case CalibrationState.FirstCalibrationSinglePoint:
                    return CalibrationState.SecondCalibrationThreePoints;
                case CalibrationState.SecondCalibrationThreePoints:
                    return CalibrationState.ThirdCalibrationThreePoints;
                case CalibrationState.ThirdCalibrationThreePoints:
                case CalibrationState.Completed:
                    return CalibrationState.Init;
                default:
                    throw new ArgumentOutOfRangeException("currentState");
            }
        }

        /// <summary>
        /// Completed has no case here and throws ArgumentOutOfRangeException, so
        /// GetCalibrationPoints must not be called after SetCalibrationCompleted.
        /// </summary>
        private CalibrationPoint[] GetPointsForState(CalibrationState state)
        {
            switch (state)
            {
                case CalibrationState.Init:
                    return new CalibrationPoint[0];
                case CalibrationState.FirstCalibrationSinglePoint:
                    return Enumerable.Range(0, 1).Select(n => _calibrationPoints[n]).ToArray();
                case CalibrationState.SecondCalibrationThreePoints:
                    return Enumerable.Range(1, 3).Select(n => _calibrationPoints[n]).ToArray();
                case CalibrationState.ThirdCalibrationThreePoints:
                    return Enumerable.Range(4, 3).Select(n => _calibrationPoints[n]).ToArray();
                default:
                    throw new ArgumentOutOfRangeException("state");
            }
        }
    }
}
