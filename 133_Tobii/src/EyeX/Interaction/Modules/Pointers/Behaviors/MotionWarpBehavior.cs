/*
 * Moves the cursor to the user's gaze point when the mouse starts moving again after being still,
 * driven by native mouse events while the behavior runs. A move after stillness arms standby
 * through a chain of gates in PrepareToStandBy. The next qualifying move either teleports at once
 * or, when directional movement is required, records a pending target and a preparation time so
 * that later moves are checked for timing, distance and heading in TryToTeleport. Standby is
 * dropped when gaze comes back near the cursor, on wheel or button input, or when gaze leaves the
 * padded screen bounds. After each warp, the landed position and a proximity lock keep standby
 * from re-arming while gaze stays near that spot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Win32;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    ///     Teleports the mouse to the gaze position when it's time to do so. 
    ///     Starts when a move is detected after the mouse hasn't been moved for a while.
    ///     Ends when the mouse is moved away from the teleport location.
    /// </summary>
    public sealed class MotionWarpBehavior : RunnableBase, IMotionTeleportBehavior
    {
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
        private readonly IUserSettings _userSettings;
        private readonly DragAndDropManager _dragAndDropManager;
        private readonly IMouseButtonsStateProvider _mouseButtonsStateProvider;
        private readonly IMouseAnalyzer _mouseAnalyzer;
        private readonly CursorWarper _cursorWarper;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IGazeManager _gazeManager;
        private readonly IMouseWarpabilityProvider _mouseWarpabilityProvider;
        private readonly IMouse _mouse;

        /// <summary>
        /// Position the warper reports landing on for the last teleport; together with
        /// _proximityRepeatTeleportLock it blocks re-arming while gaze stays within the deadzone of
        /// it.
        /// </summary>
        private Vector2? _lastWarpTarget;
        /// <summary>
        /// Radius in pixels used both for "gaze is back at the cursor" and for "gaze is near the
        /// last warp target"; cached by UpdateSettings.
        /// </summary>
        private int _deadzoneRadius;
        /// <summary>
        /// Window in milliseconds: the follow-up move must come at least this long after
        /// preparation, and mouse movement is measured over this span.
        /// </summary>
        private double _pendingObservationTime;
        /// <summary>
        /// Gaze point captured when directional mode prepares a teleport; while non-null, later
        /// moves run the TryToTeleport checks, which send the cursor to the gaze at that later move
        /// rather than to this stored value.
        /// </summary>
        private Vector2? _pendingTarget;
        /// <summary>
        /// Moment the pending target was set; compared against the analyzer's last mouse time.
        /// </summary>
        private DateTime _preparationTime = DateTime.UtcNow;
        /// <summary>
        /// A set, so adding the same user twice keeps one entry and a single RemoveDraggingUser
        /// call clears it.
        /// </summary>
        private readonly HashSet<object> _draggingUser = new HashSet<object>();

        public MotionWarpBehavior(IGazeManager gazeManager, IEyeTrackingScreenProvider eyeTrackingScreenProvider, IUserSettings userSettings,
            IMouseFactory mouseFactory, DragAndDropManager dragAndDropManager,
            IMouseButtonsStateProvider mouseButtonsStateProvider, IMouseAnalyzer mouseAnalyzer, CursorWarper cursorWarper, ICursorPositionManager cursorPositionManager,
            IStatisticsRecorder statisticsRecorder, IMouseWarpabilityProvider mouseWarpabilityProvider)
        {
            _eyeTrackingScreenProvider = eyeTrackingScreenProvider;
            _userSettings = userSettings;
            _gazeManager = gazeManager;
            // Native mouse source; its events are attached only in OnRun.
            _mouse = mouseFactory.Create(EventSourceType.Native);
            _dragAndDropManager = dragAndDropManager;
            _mouseButtonsStateProvider = mouseButtonsStateProvider;
            _mouseAnalyzer = mouseAnalyzer;
            _cursorWarper = cursorWarper;
            _cursorPositionManager = cursorPositionManager;
            _statisticsRecorder = statisticsRecorder;
            _mouseWarpabilityProvider = mouseWarpabilityProvider;
            // Settings are cached from the start, so the fields are filled before OnRun.
            UpdateSettings();
        }

        protected override void OnRun()
        {
            // Assigned before any mouse handler is attached, so _paddedScreenBounds exists when
            // the first move arrives.
            TrackedScreen = _eyeTrackingScreenProvider.TrackedScreen;
            _eyeTrackingScreenProvider.TrackedScreenBoundsChanged += OnTrackedScreenBoundsChanged;

            _mouse.Register();
            _mouse.MouseMove += OnMouseMove;
            _mouse.MouseWheel += OnMouseWheelEvent;
            _mouse.MouseDown += OnMouseButtonEvent;
            _mouse.MouseUp += OnMouseButtonEvent;
        }

        protected override void OnHalt()
        {
            // Dropping the pending target keeps a stale prepared gaze point from being checked
            // after a restart.
            _pendingTarget = null;
            _eyeTrackingScreenProvider.TrackedScreenBoundsChanged -= OnTrackedScreenBoundsChanged;

            _mouse.Unregister();
            _mouse.MouseMove -= OnMouseMove;
            _mouse.MouseWheel -= OnMouseWheelEvent;
            _mouse.MouseDown -= OnMouseButtonEvent;
            _mouse.MouseUp -= OnMouseButtonEvent;
        }

        /// <summary>
        /// Set after every teleport and cleared only once PrepareToStandBy passes all its gates;
        /// while set, gaze near _lastWarpTarget cannot re-arm standby.
        /// </summary>
        private bool _proximityRepeatTeleportLock ;
        private bool _showCursorWhenLookingBack;
        /// <summary>
        /// True between arming in StandByForTeleport and a teleport or cancel.
        /// </summary>
        bool _standingByForTeleport;
        private bool _requireDirectionalMovement;
        private double _rightDirectionAngle;
        private int _allowedDegree;

        private ScreenInformation _trackedScreen;

        private ScreenInformation TrackedScreen
        {
            get { return _trackedScreen; }
            set
            {
                _trackedScreen = value;
                // Gaze slightly beyond the tracked screen still counts as on it: the device bounds
                // are copied and inflated by 50 in each axis. Every assignment recomputes this,
                // including those from bounds-change events.
                _paddedScreenBounds = _trackedScreen.DeviceBounds.ToNewRectangle();
                _paddedScreenBounds.Inflate(50, 50);
            }
        }

        private Rectangle _paddedScreenBounds;

        private void OnTrackedScreenBoundsChanged(object sender, ScreenBoundsChangedEventArgs e)
        {
            TrackedScreen = _eyeTrackingScreenProvider.TrackedScreen;
        }

        void OnMouseWheelEvent(object sender, Tobii.Common.Input.EventArguments.MouseWheelEventArgs e)
        {
            // Wheel and button input stamp the analyzer and drop standby, so scrolling or clicking
            // never leads into a teleport from the current arming.
            _mouseAnalyzer.LastWheelTime = DateTime.UtcNow;
            CancelTeleportStandby();
        }

        void OnMouseButtonEvent(object sender, Tobii.Common.Input.EventArguments.MouseButtonEventArgs e)
        {
            _mouseAnalyzer.LastButtonToggle = DateTime.UtcNow;
            CancelTeleportStandby();
        }

        /// <summary>
        /// Gets the number of pixels gaze between an update will be ignored for teleporting.
        /// </summary>
        public int CalculateDeadzoneRadius()
        {
            // Converts the millimetre setting with the tracked screen's horizontal pixel scale and
            // truncates; for example, a conversion yielding 75.9 px gives a radius of 75.
            return (int)_eyeTrackingScreenProvider.TrackedScreen.XPixelsFromMillimeters(_userSettings.Pointers.MotionWarp.SizeOfWarpInactiveZoneInMm);
        }

        /// <summary>
        /// Update settings. To be called when settings changes has been saved.
        /// </summary>
        public void UpdateSettings()
        {
            // Each value here is a snapshot, so changed settings take effect only after this runs
            // again; OnlyWarpWhenCursorOnEyetrackedScreen is instead read live in
            // StandByForTeleport.
            _deadzoneRadius = CalculateDeadzoneRadius();
            _requireDirectionalMovement = _userSettings.Pointers.MotionWarp.WarpRequireMatchingDirectionalMouseMove;
            _rightDirectionAngle = _userSettings.Pointers.MotionWarp.RightDirectionAngle;
            _pendingObservationTime = _userSettings.Pointers.MotionWarp.PendingObservationTimeInMs;
            _showCursorWhenLookingBack = _userSettings.Pointers.MotionWarp.ShowCursorWhenLookingBack;
            _allowedDegree = _userSettings.Pointers.MotionWarp.AllowedDirectionalAngle;
        }

        /// <summary>
        /// Suspends warping while the user is in the dragging state of drag and drop (e.g. dragging a file with the mouse). 
        /// The user is typically a window handle.
        /// </summary>
        public void AddDraggingUser(object user)
        {
            _draggingUser.Add(user);
        }

        /// <summary>
        /// Remove a user from the list of currently dragging users.
        /// </summary>
        public void RemoveDraggingUser(object user)
        {
            _draggingUser.Remove(user);
        }

        /// <summary>
        /// Is now before the time where a second movement is expected. (After pending teleport state entered).
        /// </summary>
        private bool IsMouseMoveWithinObservationTime()
        {
            // Example: with a 150 ms window and preparation at time t, a mouse event at t+100 ms
            // falls inside the window and blocks the teleport, while one at t+200 ms lets the
            // checks continue.
            return (_mouseAnalyzer.LastMouseTime - _preparationTime).TotalMilliseconds < _pendingObservationTime;
        }

        /// <summary>
        /// Is the mouse movement observed, performed outside of the allowed directional angle?
        /// </summary>
        private bool IsMouseMovementOutsideAllowedAngle()
        {
            // Start and end points of the movement over the last observation window; null when the
            // history is too short.
            var lastMouseMove = _mouseAnalyzer.GetMovementVectorForTime((long)_pendingObservationTime);

            if (lastMouseMove == null)
            {
                // Movement angle could not be computed since there were not enough mouse data points.
                return false;
            }

            // The mouse's heading over the window is compared with the heading from its latest
            // point to the current gaze, so the hand must be moving toward where the user looks.
            double mouseMovementAngle = (lastMouseMove.Item2 - lastMouseMove.Item1).Angle();
            // The allowed-angle setting is in degrees; for example, 30 becomes about 0.524 rad.
            var allowAngleRad = _allowedDegree * (Math.PI / 180);
            double testAngle = (_gazeManager.LastLightlyFiltered.ToVector2() - lastMouseMove.Item2).Angle();

            return !MatchingMovement(mouseMovementAngle, testAngle, allowAngleRad);
        }

        private void TryToTeleport(Vector2 target)
        {
            // cancel reposition if the subsequent mouse move is now - teleporting would be unexpected
            if (IsMouseMoveWithinObservationTime())
            {
                // Returning here leaves standby and the pending target in place, so a later move
                // runs these checks again.
                return;
            }

            // cancel reposition if if the mouse move was NOT large enough - should not teleport because a reposition to teleport location would be a nuissance for the next move
            if (!IsThereEnoughMovementOnMouse())
            {
                return;
            }

            if (_requireDirectionalMovement)
            {
                // cancel reposition if subsequent mouse move was not tracking the mouse movement before the mouse was stopped.
                if (IsMouseMovementOutsideAllowedAngle())
                {
                    return;
                }

                TeleportTo(target);
                EndPendingTeleport();
                return;
            }

            // Without the directional requirement, a pending target still teleports once the
            // timing and distance checks pass.
            TeleportTo(target);
            EndPendingTeleport();
        }

        private bool IsThereEnoughMovementOnMouse()
        {
            var lastMouseMove = _mouseAnalyzer.GetMovementVectorForTime((long)_pendingObservationTime);

            if (lastMouseMove == null)
                return false;

            // Compared squared to avoid a square root, so the length must exceed 4 px: a move of
            // (3,2) gives 13, which is not enough, while (4,1) gives 17, which is.
            return (lastMouseMove.Item2 - lastMouseMove.Item1).LengthSquared() > 4.0 * 4.0;
        }

        private void PrepareTeleportToGaze()
        {
            // In directional mode this only records a pending target; otherwise it teleports at
            // once.
            CheckedTeleportToGaze(_requireDirectionalMovement);
        }

        void OnMouseMove(object sender, Tobii.Common.Input.EventArguments.MouseMoveEventArgs args)
        {
            // AddHistory must run first, because the stillness, timing and movement checks below
            // read the history it builds.
            if (!_mouseAnalyzer.AddHistory(args))
            {
                return; // ignore this move if the move was too small 
            }

            // The first real move after stillness only arms standby, so a teleport can happen no
            // earlier than the next move.
            if (!IsStandingByForTeleport() && _mouseAnalyzer.WasRecentlyStill())
            {
                PrepareToStandBy();
                return;
            }

            // Gaze within the deadzone of the cursor means the user looked back at the pointer, so
            // standby ends, with the ShowCursorWhenLookingBack setting passed along.
            if (HaveTheGazeReturend())
            {
                CancelTeleportStandby(_showCursorWhenLookingBack);
                return;
            }

            // A held button stops processing only when no drag is registered through
            // AddDraggingUser or the drag-and-drop manager.
            if (!IsDragging && _mouseButtonsStateProvider.ButtonIsHeld())
                return; // Let's wait for the state to change. Until then, the user is still dragging something.

            var gazePositionNow = _gazeManager.LastLightlyFiltered.ToVector2();
            // A pending target exists only in directional mode; the current gaze, not the stored
            // one, becomes the destination.
            if (_pendingTarget != null && IsStandingByForTeleport() && _paddedScreenBounds.Contains(gazePositionNow))
            {
                TryToTeleport(gazePositionNow);
                return;
            }

            // First qualifying move after arming: CheckedTeleportToGaze chooses between preparing
            // and teleporting.
            if (IsStandingByForTeleport())
            {
                PrepareTeleportToGaze();
            }
        }

        private bool IsDragging
        {
            get { return _draggingUser.Any() || _dragAndDropManager.IsDragging; }
        }

        private bool ShouldAdjustDampeningSpeed()
        {
            // Operator precedence groups this as (standing by and recently still) or just
            // teleported.
            if (_standingByForTeleport && _mouseAnalyzer.WasRecentlyStill() || _mouseAnalyzer.JustTeleported())
                return true;
            return false;
        }

        private bool HaveTheGazeReturend()
        {
            // An unknown cursor position never counts as gaze returned.
            var cursorPosition = _cursorPositionManager.CurrentPosition;
            if (!cursorPosition.HasValue)
            {
                return false;
            }

            double distanceSquared = Vector2.DistanceSquared(cursorPosition.Value, _gazeManager.LastLightlyFiltered.ToVector2());
            double deadzoneSqared = _deadzoneRadius * _deadzoneRadius;
            // Inclusive compare, so gaze exactly on the radius counts as returned. For example,
            // with radius 75 the limit is 5625; cursor (100,100) and gaze (145,160) give 45²+60² =
            // 5625, which counts as returned.
            return distanceSquared <= deadzoneSqared;
        }

        private bool IsGazeCloseToPreviousWarpTarget()
        {
            if (!_proximityRepeatTeleportLock)
            {
                return false;
            }

            if (_lastWarpTarget == null)
            {
                return false;
            }

            double distanceSquared = Vector2.DistanceSquared(_gazeManager.LastLightlyFiltered.ToVector2(), _lastWarpTarget.Value);
            double deadzoneSqared = _deadzoneRadius * _deadzoneRadius;
            // Strict compare, unlike the cursor checks: gaze exactly on the radius is not
            // considered close to the previous target.
            bool isGazeOnTeleportDeadzone = distanceSquared < deadzoneSqared;
            return isGazeOnTeleportDeadzone;
        }

        private bool IsGazeWithinDeadzoneRadius()
        {
            var cursorPosition = _cursorPositionManager.CurrentPosition;
            if (!cursorPosition.HasValue)
            {
                return false;
            }

            double distanceSquared = Vector2.DistanceSquared(cursorPosition.Value, _gazeManager.LastLightlyFiltered.ToVector2());
            double deadzoneSqared = _deadzoneRadius * _deadzoneRadius;
            return distanceSquared <= deadzoneSqared;
        }

        private void PrepareToStandBy()
        {
            // Each gate returns without arming; only when all of them pass is the proximity lock
            // cleared and standby attempted.
            if (_mouseAnalyzer.WasNonMoveInputRecentlyUsed())
            {
                return;
            }

            // Gaze already near the cursor would make a teleport pointless.
            if (IsGazeWithinDeadzoneRadius())
            {
                return;
            }

            if (!_paddedScreenBounds.Contains(_gazeManager.LastLightlyFiltered.ToVector2()))
            {
                return;
            }

            if (!IsDragging && _mouseButtonsStateProvider.ButtonIsHeld())
            {
                return;
            }

            // Blocks repeated arming while the user keeps looking at where the last warp landed.
            if (IsGazeCloseToPreviousWarpTarget())
            {
                return;
            }

            if (!_mouseWarpabilityProvider.IsMouseWarpable())
            {
                return;
            }

            // Cleared before StandByForTeleport runs, so the lock is released even when that call
            // declines to arm.
            _proximityRepeatTeleportLock = false;
            StandByForTeleport();
        }

        /// <summary>
        /// Cancel teleport. Call if no actual teleporting is wanted (anymore).
        /// </summary>
        /// <param name="showCursor">Set to false to avoid showing the cursor. (E.g. when the gaze simply returned to the mouse location - no reason to show the mouse).</param>
        public void CancelTeleportStandby(bool showCursor = true)
        {
            // Only the flag changes here; _pendingTarget is kept, and EndPendingTeleport clears
            // both.
            if (_standingByForTeleport)
            {
                _standingByForTeleport = false;
            }
        }

        /// <summary>
        /// Gets whether the behavior is standing by for teleport (i.e. ready to teleport).
        /// </summary>
        public bool IsStandingByForTeleport()
        {
            return _standingByForTeleport;
        }

        private void StandByForTeleport()
        {
            // With this setting on, a cursor off the tracked screen, or at an unknown position,
            // prevents arming.
            if (_userSettings.Pointers.MotionWarp.OnlyWarpWhenCursorOnEyetrackedScreen && !IsMouseOnTrackedScreen())
            {
                return;
            }

            if (!_standingByForTeleport)
            {
                _standingByForTeleport = true;
            }
        }

        /// <summary>
        /// Stops standing by for teleport and resets data associated to pending teleport.
        /// </summary>
        private void EndPendingTeleport()
        {
            CancelTeleportStandby();
            _pendingTarget = null;
        }

        void CheckedTeleportToGaze(bool directional = false)
        {
            var gazeData = _gazeManager.LastLightlyFiltered;

            // With the mouse off the tracked screen or invalid gaze, nothing happens and standby
            // stays armed for the next move.
            if (!IsMouseOnTrackedScreen() || !_gazeManager.IsValid(gazeData))
            {
                return;
            }

            // Gaze outside the padded bounds ends standby instead.
            if (!_paddedScreenBounds.Contains(gazeData.ToVector2()))
            {
                CancelTeleportStandby();
                return;
            }

            if (directional)
            {
                PrepareTeleport(gazeData.ToVector2());
                return;
            }

            TeleportTo(gazeData.ToVector2());
        }

        void PrepareTeleport(Vector2 point)
        {
            // The first prepared target and its time are kept, so later moves do not push the
            // observation window forward.
            if (_pendingTarget != null)
                return;

            _preparationTime = DateTime.UtcNow;
            _pendingTarget = point;
        }

        private bool IsMouseOnTrackedScreen()
        {
            var cp = _cursorPositionManager.CurrentPosition;
            if (!cp.HasValue)
            {
                return false;
            }

            var cursorPosition = cp.Value;
            // Unlike the gaze checks, no padding applies to the cursor test.
            return _eyeTrackingScreenProvider.TrackedScreen.DeviceBounds.Contains(cursorPosition.ToOldVector2());
        }

        public async void TeleportTo(Vector2 target)
        {
            // State is cleared before the await, so moves arriving while the warp runs cannot
            // teleport again from the current arming.
            _standingByForTeleport = false;
            _pendingTarget = null;
            Vector2? cursorBeforeWarp = _cursorPositionManager.CurrentPosition;
            // A missing cursor position is recorded as -1 for both coordinates.
            _statisticsRecorder.Record("mouse.teleport.request", (int)target.X, (int)target.Y, (int)(cursorBeforeWarp.HasValue ? cursorBeforeWarp.Value.X : -1), (int)(cursorBeforeWarp.HasValue ? cursorBeforeWarp.Value.Y : -1));
            // The lines after the await run only when the warp completes; as an async void method,
            // callers cannot wait for that.
            var warppedTarget = await _cursorWarper.WarpTo(target, CursorPositionRestore.Exclusive);
            // Stores where the warper reports landing, which may differ from the request; the
            // proximity check measures against this.
            _lastWarpTarget = warppedTarget;
            _mouseAnalyzer.LastTeleported = DateTime.UtcNow;
            _proximityRepeatTeleportLock = true;
        }

        private bool MatchingMovement(double movementAngle, double testAngle, double allowed = Double.NaN)
        {
            // Handles wrap-around: headings of 6.11 and 0.17 rad give a raw delta of 5.94, which
            // is reduced to 2π − 5.94 ≈ 0.35 rad (about 20°).
            double delta = Math.Abs(movementAngle - testAngle);
            delta = Math.Min(delta, Math.Abs(2.0 * Math.PI - delta));

            // NaN means no explicit tolerance was given and falls back to the cached
            // RightDirectionAngle setting; the comparison is strict.
            var rightDirectionAngle = double.IsNaN(allowed) ? _rightDirectionAngle : allowed;
            return delta < rightDirectionAngle;
        }
    }
}
