/*
 * Keeps a short history of mouse moves and the times of recent button and wheel input. From these
 * it answers whether the mouse was still, moving or recently used, and it tunes the system pointer
 * speed. Callers feed moves through AddHistory and set the button and wheel times directly.
 * AdjustAccelerationSpeed compares the last 50 ms of movement with the current gaze point and
 * raises or lowers the speed relative to the startup system speed. Settings are re-read when user
 * settings or the tracked display change, and ResetSpeed restores the original speed and
 * acceleration.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.TemporaryCommon;

namespace Tobii.EyeX.Interaction.Foundation.Input.Mouse
{
    public class MouseAnalyzer : IMouseAnalyzer, IDisposable
    {
        /// <summary>
        /// History holds at most this many moves; once it is exceeded, the oldest is dropped.
        /// </summary>
        private const int QueueSize = 100;
        /// <summary>
        /// A gap longer than this between two accepted moves marks the mouse as having been still
        /// before the newer one.
        /// </summary>
        private static readonly TimeSpan TimeSinceLastMovementThreshold = TimeSpan.FromMilliseconds(60);
        /// <summary>
        /// Only moves within this window before now form the vector used for acceleration.
        /// </summary>
        private static readonly TimeSpan VectorMovementTimespan = TimeSpan.FromMilliseconds(50);

        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IStatisticsRecorder _statisticsRecorder;
        /// <summary>
        /// Captured once at construction so ResetSpeed can put it back.
        /// </summary>
        private readonly SystemParametersHelper.MousePointerAcceleration _defaultMouseAcceleration;

        /// <summary>
        /// Serves both the wheel check and the combined button-or-wheel check.
        /// </summary>
        private TimeSpan _wheelTimeoutThreshold;

        private bool _onlyAccelerateMouseTowardsGaze;
        private bool _accelerationEnabled;
        private int _mousePointerProximityRadius;
        private int _noProximityAcceleration;
        private int _closeProximityDeacceleration;
        private double _accelerateTowardsGazeAngle;

        private bool _wasRecentlyStill;

        private readonly List<MouseMoveEventArgs> _mouseMoveEventHistory = new List<MouseMoveEventArgs>();
        private readonly IUserSettings _settings;

        /// <summary>
        /// Read from the system once, when the type is first used. Every speed this class sets is
        /// derived from it, so a later change to the system speed is not picked up.
        /// </summary>
        public static readonly int DefaultMouseSpeed = SystemParametersHelper.MouseSpeed;

        public MouseAnalyzer(IUserSettings userSettings,
                              IEyeTrackingScreenProvider eyeTrackingScreenProvider,
                              ICursorPositionManager cursorPositionManager,
                              IStatisticsRecorder statisticsRecorder)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _settings = userSettings;
            _statisticsRecorder = statisticsRecorder;
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingScreenProvider_TrackedDisplaySettingsChanged;
            userSettings.SettingsUpdated += UserSettings_SettingsUpdated;
            UpdateSettings(userSettings.Pointers);

            // Placing the input times a day in the past makes every recently-used check false
            // until real input arrives.
            MonotonicTimestamp longAGo = MonotonicTimestamp.Now() - TimeSpan.FromDays(1);
            LastMouseTime = longAGo;
            LastMouseSpeed = DefaultMouseSpeed;
            LastButtonToggle = longAGo;
            LastWheelTime = longAGo;
            _defaultMouseAcceleration = SystemParametersHelper.MouseAcceleration;
            _wasRecentlyStill = true;
        }

        private Task UserSettings_SettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            UpdateSettings(_settings.Pointers);
            return Task.CompletedTask;
        }

        private void EyeTrackingScreenProvider_TrackedDisplaySettingsChanged(object sender, TrackedScreenAndDisplayConfigurationEventArgs e)
        {
            UpdateSettings(_settings.Pointers);
        }

        public void Dispose()
        {
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged -= EyeTrackingScreenProvider_TrackedDisplaySettingsChanged;
            _settings.SettingsUpdated -= UserSettings_SettingsUpdated;
        }

        public List<MouseMoveEventArgs> MouseMoveEventHistory => _mouseMoveEventHistory;
        private bool HasHistory => _mouseMoveEventHistory.Count > 0;
        private MouseMoveEventArgs LastMouseMoveEvent => MouseMoveEventHistory[MouseMoveEventHistory.Count - 1];
        public MonotonicTimestamp LastMouseTime { get; private set; }
        public MonotonicTimestamp LastButtonToggle { get; set; }
        public MonotonicTimestamp LastWheelTime { get; set; }
        public int LastMouseSpeed { get; private set; }

        private bool IsDuplicate(MouseMoveEventArgs mouseMoveEventArgs)
        {
            // Only the newest entry is compared, so a repeat of an older native timestamp is still
            // accepted.
            return HasHistory && LastMouseMoveEvent.Data.TimestampNative == mouseMoveEventArgs.Data.TimestampNative;
        }

        public bool AddHistory(MouseMoveEventArgs mouseMoveEventArgs)
        {
            if (IsDuplicate(mouseMoveEventArgs))
            {
                return false;
            }

            // Measured before LastMouseTime is updated, so this is the gap to the previous
            // accepted move. The first move after construction sees a gap of about a day and
            // counts as still.
            _wasRecentlyStill = (mouseMoveEventArgs.Data.Timestamp - LastMouseTime) > TimeSinceLastMovementThreshold;

            MouseMoveEventHistory.Add(mouseMoveEventArgs);
            LastMouseTime = mouseMoveEventArgs.Data.Timestamp;

            if (MouseMoveEventHistory.Count > QueueSize)
            {
                MouseMoveEventHistory.RemoveAt(0);
            }

            return true;
        }

        public void UpdateSettings(PointersSettings settings)
        {
            _wheelTimeoutThreshold = TimeSpan.FromMilliseconds(settings.WheelTimeoutThreshold);
            _accelerationEnabled = settings.AccelerationEnabled;
            // The radius setting is in millimetres and becomes whole pixels through the tracked
            // screen's horizontal scale, so a display change alters it.
            _mousePointerProximityRadius = (int) _eyeTrackingScreenProvider.TrackedScreen().XPixelsFromMillimeters(settings.AccelerationProximityRadius);
            _onlyAccelerateMouseTowardsGaze = settings.OnlyAccelerateMouseTowardsGaze;
            _closeProximityDeacceleration = settings.CloseProximityDeacceleration;
            _noProximityAcceleration = settings.NoProximityAcceleration;
            _accelerateTowardsGazeAngle = settings.AccelerateTowardsGazeAngle;
        }

        public TimeSpan TimeSinceLastMouseMove(MonotonicTimestamp now)
        {
            // Without history, LastMouseTime is only the startup placeholder, so MaxValue stands
            // for never moved.
            return HasHistory ? now - LastMouseTime : TimeSpan.MaxValue;
        }

        public bool WasScrollWheelRecentlyUsed(MonotonicTimestamp now)
        {
            return TimeSinceLastMouseWheel(now) < _wheelTimeoutThreshold;
        }

        public bool WasNonMoveInputRecentlyUsed(MonotonicTimestamp now)
        {
            return TimeSinceLastNonMoveInput(now) < _wheelTimeoutThreshold;
        }

        public bool WasRecentlyStill(MonotonicTimestamp now)
        {
            // Reflects the last accepted move, not the time passed in.
            return _wasRecentlyStill;
        }

        public MovementVector GetMovementSince(MonotonicTimestamp time)
        {
            return CalculateMovementSince(time) ?? MovementVector.Zero;
        }

        private MovementVector CalculateMovementSince(MonotonicTimestamp time)
        {
            var mouseMoveEventArgsNewerThan = GetMouseMoveEventsNewerThan(time);
            if (mouseMoveEventArgsNewerThan == null || mouseMoveEventArgsNewerThan.Count < 2)
            {
                return null;
            }
            // The list comes back newest first, so its last element is the oldest move and the
            // vector runs from the oldest position to the newest. Fewer than two moves give no
            // direction, which yields null above.
            return new MovementVector(mouseMoveEventArgsNewerThan[mouseMoveEventArgsNewerThan.Count - 1].Data.CurrentPositionPx,
                                      mouseMoveEventArgsNewerThan[0].Data.CurrentPositionPx);
        }

        public void AdjustDampeningSpeed(bool recentlyTeleported)
        {
            if (recentlyTeleported)
            {
                // Halves the base speed with integer division, so a base of 10 gives 5 and 11 also
                // gives 5.
                SetMouseSpeedIfChanged(DefaultMouseSpeed / 2);
            }
            else
            {
                SetMouseSpeedIfChanged(DefaultMouseSpeed);
            }
        }

        public void ResetSpeed()
        {
            // Writes unconditionally, unlike SetMouseSpeedIfChanged, and also restores the
            // acceleration captured at construction.
            SystemParametersHelper.MouseSpeed = DefaultMouseSpeed;
            LastMouseSpeed = DefaultMouseSpeed;
            SystemParametersHelper.MouseAcceleration = _defaultMouseAcceleration;
        }

        public void AdjustAccelerationSpeed(MonotonicTimestamp now, bool isOldGazePoint, bool readyForTeleport, Vector2 currentGaze)
        {
            if (!_accelerationEnabled)
            {
                SetMouseSpeedIfChanged(DefaultMouseSpeed);
                return;
            }

            if (readyForTeleport && isOldGazePoint)
            {
                // Written directly rather than through SetMouseSpeedIfChanged, with LastMouseSpeed
                // kept in step.
                SystemParametersHelper.MouseSpeed = DefaultMouseSpeed;
                LastMouseSpeed = DefaultMouseSpeed;
                return;
            }

            // With fewer than two moves in the last 50 ms, the speed is left as it was.
            var mouseMovement = CalculateMovementSince(now - VectorMovementTimespan);
            if (mouseMovement == null)
            {
                return;
            }

            var resultingPos = mouseMovement.Start;
            var endPos = mouseMovement.End;

            // endPos is the newest mouse position and resultingPos the oldest in the window, so
            // the direction tested is the recent movement.
            var accelerationDelta = SensitivityBasedAccelerationProfileDelta(currentGaze, endPos, resultingPos);

            // Math.Round rounds halves to even, so a delta of -3.5 gives -4 and 2.5 gives 2; with
            // a base of 10, those yield 6 and 12.
            var newMouseSpeed = DefaultMouseSpeed + (int)Math.Round(accelerationDelta);

            SetMouseSpeedIfChanged(newMouseSpeed);
        }

        private double SensitivityBasedAccelerationProfileDelta(Vector2 target, Vector2 lastMouse, Vector2 secondLastMouse)
        {
            var distance = Vector2.Distance(lastMouse, target);

            var angle = AngleDifferenceBetweenMouseMoveAndMouseToGaze(target, lastMouse, secondLastMouse);
            // Maps an angle of 0 to 1 and π to 0, so moving straight at the gaze gets full
            // acceleration and moving at a right angle gets half.
            var angleScalar = 1 - angle / Math.PI;

            // A radius of zero makes this branch unreachable, so the division never divides by
            // zero. Inside it, the delta rises linearly from minus the deceleration at the gaze
            // point to zero at the radius. Example: deceleration 5, radius 100 and distance 40
            // give -3.
            if (distance < _mousePointerProximityRadius)
            {
                // Deccelerate close to target but never stop completely
                return -_closeProximityDeacceleration + (distance / _mousePointerProximityRadius) * _closeProximityDeacceleration;
            }
            
            // The setting is compared directly with the radian angle computed above.
            if (_onlyAccelerateMouseTowardsGaze && angle < _accelerateTowardsGazeAngle)
            {
                return _noProximityAcceleration * angleScalar;
            }

            // Outside that angle with the restriction on, nothing is added, so the speed returns
            // to the base.
            if (_onlyAccelerateMouseTowardsGaze)
            {
                return 0;
            }
            
            // Far from target or mouse movement in a different direction away from target => accelerate
            return _noProximityAcceleration;
        }

        /// <summary>
        /// Folds the difference of two direction angles into 0 to π, so the wrap between them does
        /// not matter. Example: angles differing by 3π/2 give π/2.
        /// </summary>
        private static double AngleDifferenceBetweenMouseMoveAndMouseToGaze(Vector2 point, Vector2 lastMouse, Vector2 secondLastMouse)
        {
            var previousMovement = (lastMouse - secondLastMouse).Angle();
            var currentPoint = (point - lastMouse).Angle();

            return Math.PI - Math.Abs(Math.PI - Math.Abs(previousMovement - currentPoint));
        }

        private TimeSpan TimeSinceLastMouseWheel(MonotonicTimestamp now)
        {
            return now - LastWheelTime;
        }

        private TimeSpan TimeSinceLastButtonToggle(MonotonicTimestamp now)
        {
            return now - LastButtonToggle;
        }

        private TimeSpan TimeSinceLastNonMoveInput(MonotonicTimestamp now)
        {
            var buttonToggle = TimeSinceLastButtonToggle(now);
            var wheelUsage = TimeSinceLastMouseWheel(now);
            // The smaller elapsed time belongs to whichever of button or wheel input came last.
            return buttonToggle <= wheelUsage ? buttonToggle : wheelUsage;
        }

        private List<MouseMoveEventArgs> GetMouseMoveEventsNewerThan(MonotonicTimestamp time)
        {
            if (!HasHistory)
            {
                return null;
            }
            var result = new List<MouseMoveEventArgs>();
            // Walks back from the newest entry and stops at the first one older than time, relying
            // on moves being appended in time order. Returns null with no history and may return
            // an empty list otherwise.
            for (var i = MouseMoveEventHistory.Count - 1; i >= 0; i--)
            {
                if (MouseMoveEventHistory[i].Data.Timestamp < time)
                {
                    break;
                }
                result.Add(MouseMoveEventHistory[i]);
            }
            return result;
        }

        private void SetMouseSpeedIfChanged(int speed)
        {
            // LastMouseSpeed caches the value last written, so repeated requests for the same
            // speed skip the system call.
            if (speed == LastMouseSpeed)
            {
                return;
            }
            SystemParametersHelper.MouseSpeed = speed;
            LastMouseSpeed = speed;
        }
    }
}
