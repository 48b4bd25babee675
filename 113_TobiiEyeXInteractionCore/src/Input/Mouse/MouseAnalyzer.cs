/*
 * Tracks recent mouse activity and tunes the system pointer speed from it. Each move event passed
 * to AddHistory goes into a bounded, oldest-first history, while button and wheel times are set
 * from outside through the public properties. AdjustAccelerationSpeed turns the last 50 ms of that
 * history into a MovementVector and compares its direction and end point with the current gaze
 * point to pick a speed offset. The system setting is written only through SetMouseSpeedIfChanged,
 * the direct write on the teleport path, and ResetSpeed. Pointer settings are re-read whenever
 * user settings or the tracked display change, and Dispose drops both subscriptions.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Vector = System.Windows.Vector;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    public class MouseAnalyzer : IMouseAnalyzer, IDisposable
    {
        private const int QueueSize = 100;
        /// <summary>
        /// Read once when the type is initialised, so every speed this class sets is an offset from
        /// the system speed at that moment.
        /// </summary>
        public static readonly int DefaultMouseSpeed = SystemParametersHelper.MouseSpeed;
        /// <summary>
        /// A gap between two stored moves longer than this marks the pointer as having been still
        /// before the newer move.
        /// </summary>
        private static readonly TimeSpan TimeSinceLastMovementThreshold = TimeSpan.FromMilliseconds(60);
        private static readonly TimeSpan VectorMovementTimespan = TimeSpan.FromMilliseconds(50);
        /// <summary>
        /// Ordered oldest to newest by insertion and capped at QueueSize entries.
        /// </summary>
        private readonly List<MouseMoveEventArgs> _mouseMoveEventHistory = new List<MouseMoveEventArgs>();

        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly SystemParametersHelper.MousePointerAcceleration _defaultMouseAcceleration;
        private readonly Settings.Configuration.IUserSettings _settings;

        private TimeSpan _wheelTimeoutThreshold;
        private bool _onlyAccelerateMouseTowardsGaze;
        private bool _accelerationEnabled;
        private int _mousePointerProximityRadius;
        private int _noProximityAcceleration;
        private int _closeProximityDeacceleration;
        private double _accelerateTowardsGazeAngle;
        private bool _wasRecentlyStill;


        public MouseAnalyzer(Settings.Configuration.IUserSettings userSettings, IEyeTrackingScreenProvider eyeTrackingScreenProvider, ICursorPositionManager cursorPositionManager, IStatisticsRecorder statisticsRecorder)    
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _settings = userSettings;
            _statisticsRecorder = statisticsRecorder;
            _eyeTrackingScreenProvider.TrackedDisplaySettingsChanged += EyeTrackingScreenProvider_TrackedDisplaySettingsChanged;
            userSettings.SettingsUpdated += UserSettings_SettingsUpdated;

            UpdateSettings(userSettings.Pointers);

            // Starting the timestamps a day in the past makes the wheel and button "recently used"
            // checks return false until real input arrives.
            var initTimestamp = MonotonicTimestamp.Now() - TimeSpan.FromDays(1);
            LastMouseTime = initTimestamp;
            // Matches the cached speed to the default, so a first request for the default speed
            // does not write the system setting.
            LastMouseSpeed = DefaultMouseSpeed;
            LastButtonToggle = initTimestamp;
            LastWheelTime = initTimestamp;
            // Captured here so ResetSpeed can restore the acceleration that was active when this
            // instance was built.
            _defaultMouseAcceleration = SystemParametersHelper.MouseAcceleration;
            _wasRecentlyStill = true;
        }

        private void UserSettings_SettingsUpdated(object sender, Settings.Framework.SettingsUpdatedEventArgs e)
        {
            UpdateSettings(_settings.Pointers);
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
            // Only the newest stored event is compared, so a repeat of an older event is still
            // accepted.
            return HasHistory && LastMouseMoveEvent.Data.TimestampNative == mouseMoveEventArgs.Data.TimestampNative;
        }

        public bool AddHistory(MouseMoveEventArgs mouseMoveEventArgs)
        {
            if(IsDuplicate(mouseMoveEventArgs))
            {
                return false;
            }

            // Measured against the previous move before LastMouseTime is overwritten. With the
            // last move at 1000 ms and this one at 1100 ms, the 100 ms gap is over 60 ms, so the
            // flag becomes true.
            _wasRecentlyStill = mouseMoveEventArgs.Data.Timestamp - LastMouseTime > TimeSinceLastMovementThreshold;

            MouseMoveEventHistory.Add(mouseMoveEventArgs);
            LastMouseTime = mouseMoveEventArgs.Data.Timestamp;
            // When the 101st event arrives, the oldest is dropped, keeping the count at 100.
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
            // The proximity radius is set in millimetres and converted to pixels of the tracked
            // screen, with the fraction cut off by the int cast.
            _mousePointerProximityRadius = (int)_eyeTrackingScreenProvider.TrackedScreen().XPixelsFromMillimeters(settings.AccelerationProximityRadius);
            _onlyAccelerateMouseTowardsGaze = settings.OnlyAccelerateMouseTowardsGaze;
            _closeProximityDeacceleration = settings.CloseProximityDeacceleration;
            _noProximityAcceleration = settings.NoProximityAcceleration;
            _accelerateTowardsGazeAngle = settings.AccelerateTowardsGazeAngle;
        }

        public TimeSpan TimeSinceLastMouseMove(MonotonicTimestamp now)
        {
            // An empty history reports TimeSpan.MaxValue, so any "moved recently" comparison
            // fails.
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
            return _wasRecentlyStill;
        }

        public MovementVector GetMovementSince(MonotonicTimestamp time)
        {
            return CalculateMovementSince(time) ?? MovementVector.Zero;
        }

        private MovementVector CalculateMovementSince(MonotonicTimestamp time)
        {
            var events = GetMouseMoveEventsNewerThan(time);
            if(events == null || events.Count < 2)
            {
                return null;
            }

            // The list comes back newest first, so the last element is the oldest point (Start)
            // and the first is the newest (End).
            return new MovementVector(events[events.Count - 1].Data.CurrentPositionPx, events[0].Data.CurrentPositionPx);
        }

        public void AdjustDampeningSpeed(bool recentlyTeleported)
        {
            if(recentlyTeleported)
            {
                // Integer division rounds down, so a default speed of 11 becomes 5.
                SetMouseSpeedIfChanged(DefaultMouseSpeed / 2);
            }
            else // This must be the default when dampening is not active.
            {
                SetMouseSpeedIfChanged(DefaultMouseSpeed);
            }
        }

        public void ResetSpeed()
        {
            // Writes the system settings directly without updating LastMouseSpeed.
            SystemParametersHelper.MouseSpeed = DefaultMouseSpeed;
            SystemParametersHelper.MouseAcceleration = _defaultMouseAcceleration;
        }

        public void AdjustAccelerationSpeed(MonotonicTimestamp now, bool isOldGazePoint, bool readyForTeleport, Vector2 currentGaze)
        {

            if (!_accelerationEnabled)
            {
                SetMouseSpeedIfChanged(DefaultMouseSpeed);
                return;
            }

            // This writes the system setting directly, bypassing SetMouseSpeedIfChanged, and
            // records the value in LastMouseSpeed.
            if(readyForTeleport && isOldGazePoint)
            {
                SystemParametersHelper.MouseSpeed = DefaultMouseSpeed;
                LastMouseSpeed = DefaultMouseSpeed;
                return;
            }

            // At least two moves within the last 50 ms are needed. With fewer, the speed is left
            // as it is.
            var vector = CalculateMovementSince(now - VectorMovementTimespan);
            if(vector == null)
            {
                return;
            }

            var start = vector.Start;
            var end = vector.End;

            var profileDelta = SensitivityBasedAccelerationProfileDelta(currentGaze, end, start);

            // Math.Round rounds halves to even, so a delta of 4.5 gives +4 and a delta of -2.5
            // gives -2.
            var newSpeed = DefaultMouseSpeed + (int) Math.Round(profileDelta);

            SetMouseSpeedIfChanged(newSpeed);
        }

        private double SensitivityBasedAccelerationProfileDelta(Vector2 target, Vector2 lastMouse, Vector2 secondLastMouse)
        {
            var distance = Vector2.Distance(lastMouse, target);
            var delta = AngleDifferenceBetweenMouseMoveAndMouseToGaze(target, lastMouse, secondLastMouse);
            // Maps the angle delta from 0..π to 1..0, so movement straight at the gaze scores 1
            // and movement straight away scores 0.
            var gazeSensitivity = 1 - delta / Math.PI;

            // Near the gaze the speed falls off linearly from -closeProximityDeacceleration at
            // distance 0 to 0 at the radius. With a deceleration of 4, a radius of 100 and a
            // distance of 25, this gives -4 + 0.25 * 4 = -3. A radius of 0 never enters this
            // branch, so it never divides by zero.
            if (distance < _mousePointerProximityRadius)
            {
                return -_closeProximityDeacceleration + (distance / _mousePointerProximityRadius * _closeProximityDeacceleration);                
            }
            
            // The threshold is compared with a delta in radians. With an acceleration of 6 and a
            // delta of π/4 under the threshold, the result is 6 * 0.75 = 4.5.
            if(_onlyAccelerateMouseTowardsGaze && delta < _accelerateTowardsGazeAngle)
            {
                return _noProximityAcceleration * gazeSensitivity;
            }
            
            if(_onlyAccelerateMouseTowardsGaze)
            {
                return 0;
            }

            return _noProximityAcceleration;
        }

        private static double AngleDifferenceBetweenMouseMoveAndMouseToGaze(Vector2 point, Vector2 lastMouse, Vector2 secondLastMouse)
        {
            var mouseMovementAngle = (lastMouse - secondLastMouse).Angle();
            var gazeAngle = (point - lastMouse).Angle();
            // Folds the raw angle difference onto the shorter way round, from 0 to π. For headings
            // of 350° and 10°, the raw difference of 340° becomes 180 - |180 - 340| = 20°.
            var delta = Math.PI - Math.Abs(Math.PI - Math.Abs(mouseMovementAngle - gazeAngle));
            return delta;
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
            var lastInput = TimeSinceLastButtonToggle(now);
            var lastWheel = TimeSinceLastMouseWheel(now);

            // Picks the smaller elapsed time, that is, the more recent of a button toggle and a
            // wheel event.
            return lastInput <= lastWheel ? lastInput : lastWheel;
        }

        private List<MouseMoveEventArgs> GetMouseMoveEventsNewerThan(MonotonicTimestamp time)
        {
            if (!HasHistory)
            {
                return null;
            }

            var res = new List<MouseMoveEventArgs>();

            // Walks from newest to oldest and stops at the first event older than the cutoff, so
            // the result is newest first. Events stamped exactly at the cutoff are kept.
            for (var i = MouseMoveEventHistory.Count - 1; i >= 0; i--)
            {
                if (MouseMoveEventHistory[i].Data.Timestamp < time)
                {
                    break;
                }

                res.Add(MouseMoveEventHistory[i]);
            }

            return res;
        }

        private void SetMouseSpeedIfChanged(int speed)
        {
            // Compares with the cached value, not the live system setting, so no redundant system
            // call is made.
            if(speed == LastMouseSpeed)
            {
                return;
            }

            SystemParametersHelper.MouseSpeed = speed;
            LastMouseSpeed = speed;
        }
    }

    /// <summary>
    /// An immutable pair of points, where Start is the older position and End the newer one.
    /// </summary>
    public sealed class MovementVector
    {
        public static readonly MovementVector Zero = new MovementVector(Vector2.Zero, Vector2.Zero);

        public MovementVector(Vector2 start, Vector2 end)
        {
            Start = start;
            End = end;
        }

        public Vector2 Start { get; }
        public Vector2 End { get; }
        public Vector2 Direction => End - Start;

        public double SquaredLength()
        {
            return Direction.LengthSquared();
        }

        public bool IsPointInTheSameDirection(Vector2 target, double rightDirectionAngle, double epsilonDegrees)
        {
            var movementAngle = Direction.Angle();
            // The tolerance is given in degrees and converted to radians to match the values that
            // Angle returns.
            var epsilon = epsilonDegrees * Constants.DegreesToRadians;
            // The target's direction is measured from the end of the movement, the pointer's
            // latest position.
            var testAngle = (target - End).Angle();
            return !MatchingMovement(movementAngle, testAngle, epsilon);
        }

        private static bool MatchingMovement(double movementAngle, double testAngle, double rightDirectionAngle)
        {
            var delta = Math.Abs(movementAngle - testAngle);
            // Takes the shorter way round the circle, so headings of 350° and 10° differ by 20°,
            // not 340°.
            delta = Math.Min(delta, Math.Abs(Constants.TwoPi - delta));
            return delta < rightDirectionAngle;
        }
    }
}
