/*
 * Warps the mouse cursor to the user's gaze point when a touchpad finger is held. While running,
 * it listens to touchpad state changes and drag-and-drop changes. On finger-down it records the
 * current fixation point as a candidate, or records a denial if gaze is stale or inside the
 * deadzone, and can preview the candidate. On the move to one-finger-held it uses the candidate at
 * most once, until the pad returns to its pristine state. A tap while held sends a left click, and
 * a drag forces the motion warp behavior to run until the drag ends or the scheduled reset fires.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Utils;
using Tobii.EyeX.Common.Win32;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public class TouchTeleportBehavior: RunnableBase
    {
        private readonly IUserSettings _userSettings;
        private readonly IGazeManager _gaze;
        private readonly IMouseManager _mouseManager;
        private readonly IEyeTrackingScreenProvider _eyeTrackingScreenManager;
        private readonly FakePointerVisualizerWindow _fakePointerVisualizerWindow;
        private readonly DragAndDropManager _dragAndDropManager;
        private readonly MotionWarpBehavior _motionWarpBehavior;
        
        /// <summary>
        /// Set only when the candidate is replaced outright. It drives both the 500 ms freshness
        /// check and the visualization-delay window in PrepareTouchPadWarp.
        /// </summary>
        private DateTime _timeExplicitTeleportPositionCandidate;
        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private Vector2? _explicitTeleportPositionCandidate;
        /// <summary>
        /// Set at finger-down when gaze was stale or within the deadzone. TriggerTeleport records a
        /// failure instead of warping while it has a value.
        /// </summary>
        private DateTime? _explicitTeleportDenied;
        /// <summary>
        /// Becomes true after any teleport attempt, successful or not, and is cleared only when the
        /// state machine enters PristineState.
        /// </summary>
        private bool _exhausted;
        private OneFingerHeldState _oneFingerHeldState;
        private readonly object _dragLock = new object();
        /// <summary>
        /// Used to schedule ResetMotionTeleport once a drag has forced motion warp to run.
        /// </summary>
        private readonly ThrottledInvoker _delayedDragAndDropReset = new ThrottledInvoker(10000);

        public TouchTeleportBehavior(IUserSettings userSettings, IGazeManager gaze, IMouseManager mouseManager, IEyeTrackingScreenProvider eyeTrackingScreenManager, FakePointerVisualizerWindow fakePointerVisualizerWindow, DragAndDropManager dragAndDropManager, MotionWarpBehavior motionWarpBehavior, ITouchPadStateMachine touchPadStateMachine)
        {
            _userSettings = userSettings;
            _gaze = gaze;
            _mouseManager = mouseManager;
            _eyeTrackingScreenManager = eyeTrackingScreenManager;
            _fakePointerVisualizerWindow = fakePointerVisualizerWindow;
            _dragAndDropManager = dragAndDropManager;
            _motionWarpBehavior = motionWarpBehavior;
            _touchPadStateMachine = touchPadStateMachine;
        }

        /// <summary>
        /// The deadzone radius is a millimetre setting converted to pixels on the tracked screen.
        /// The comparison is strict, so with a 40 px radius a gaze 40 px from the cursor counts as
        /// inside and returns false.
        /// </summary>
        public bool IsGazingOutsideDeadzone(Vector2 gaze)
        {
            var deadzoneRadius = _eyeTrackingScreenManager.TrackedScreen.XPixelsFromMillimeters(_userSettings.CursorAcceleration.TouchTeleport.DeadzoneRadius);
            var gazeDistanceFromCursor = Vector2.Distance(_mouseManager.MouseState.CurrentMousePosition, gaze);

            return gazeDistanceFromCursor > deadzoneRadius;
        }

        protected override Task OnRun()
        {
            _touchPadStateMachine.StateChanged += OnTouchPadStateChanged;
            _dragAndDropManager.IsDraggingChanged += OnDraggingChanged;
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            _touchPadStateMachine.StateChanged -= OnTouchPadStateChanged;
            _dragAndDropManager.IsDraggingChanged -= OnDraggingChanged;
            return Task.CompletedTask;
        }

        private void OnTouchPadStateChanged(object sender, TouchPadStateChangedEventArgs e)
        {
            if (e.NewState is OneFingerHeldState)
            {
                // Kept so the Tapped handler can be detached from the same instance when this
                // state is left.
                _oneFingerHeldState = (OneFingerHeldState)e.NewState;
                TriggerTeleport();
                _oneFingerHeldState.Tapped += OnTouchDownHeldAndTapped;
            }

            if (e.OldState is OneFingerHeldState)
            {
                _oneFingerHeldState.Tapped -= OnTouchDownHeldAndTapped;
                _oneFingerHeldState = null;
            }

            // Finger-down prepares the candidate that the later held state consumes.
            if (e.NewState is OneFingerDownState)
            {
                PrepareTouchPadWarp();
            }

            if (e.OldState is OneFingerDownState)
            {
                HidePreview();
            }
            
            // Returning to pristine re-arms TriggerTeleport for the next touch cycle.
            if (e.NewState is PristineState)
            {
                Reset();
            }
        }

        private void Reset()
        {
            _exhausted = false;
        }

        private void TriggerTeleport()
        {
            if (_exhausted)
            {
                return; // Only teleport once per down-up cycle
            }

            // Every path below clears the candidate and the denial and sets _exhausted, so nothing
            // carries into a later cycle.
            if (!_explicitTeleportPositionCandidate.HasValue)
            {
                StatisticRecorder.Record("touchteleport.failed.nocandidate");
            }
            else if (_explicitTeleportDenied.HasValue)
            {
                StatisticRecorder.Record("touchteleport.failed.denied");
            }
            else
            {
                if (_mouseManager.MouseState.ButtonIsHeld())
                {
                    // Some buttons are being held while it is time to teleport
                    StatisticRecorder.Record("touchteleport.failed.buttonheld");
                }
                else if (IsGazingOutsideDeadzone(_explicitTeleportPositionCandidate.Value))
                {
                    StatisticRecorder.Record("touchteleport.teleported", _explicitTeleportPositionCandidate.Value);
                    _mouseManager.WarpTo(_explicitTeleportPositionCandidate.Value);
                }
            }

            _explicitTeleportPositionCandidate = null;
            _explicitTeleportDenied = null;

            _exhausted = true;
        }

        private void OnTouchDownHeldAndTapped(object sender, EventArgs eventArgs)
        {
            InputHelper.MouseButtonAction(MouseButton.Left, InputHelper.MouseAction.Click);
        }

        private void PrepareTouchPadWarp()
        {
            var fixationPoint = _gaze.GetSuggestedFixationPoint();

            // Stale gaze, or a fixation inside the deadzone, denies the teleport and drops any
            // earlier candidate.
            if (_gaze.IsOld || !IsGazingOutsideDeadzone(fixationPoint))
            {
                _explicitTeleportDenied = DateTime.UtcNow;
                _explicitTeleportPositionCandidate = null;
            }
            else
            {
                _explicitTeleportDenied = null;

                // A missing candidate, or one older than 500 ms, is replaced and its timestamp
                // renewed. A fresher one keeps its original timestamp.
                if (!_explicitTeleportPositionCandidate.HasValue ||
                     _timeExplicitTeleportPositionCandidate.IsUtcOlderThanMs(500))
                {
                    _explicitTeleportPositionCandidate = fixationPoint;
                    _timeExplicitTeleportPositionCandidate = DateTime.UtcNow;
                }
                else if (_userSettings.CursorAcceleration.TouchTeleport.VisualizationEnabled &&
                        !_timeExplicitTeleportPositionCandidate.IsUtcOlderThanMs(_userSettings.CursorAcceleration.TouchTeleport.VisualizationDelay))
                {
                    _explicitTeleportPositionCandidate = fixationPoint;
                }
            }

            // The preview appears only for a candidate that was not denied in this call.
            if (!_explicitTeleportDenied.HasValue &&
                _userSettings.CursorAcceleration.TouchTeleport.VisualizationEnabled &&
                _explicitTeleportPositionCandidate.HasValue)
            {
                Vector2 target = _explicitTeleportPositionCandidate.Value;
                _fakePointerVisualizerWindow.ShowAt(target, _userSettings.CursorAcceleration.TouchTeleport.VisualizationDelay);
            }
        }

        private void HidePreview()
        {
            _fakePointerVisualizerWindow.HidePointer();
        }

        private void OnDraggingChanged(object sender, EventArgs e)
        {
                // Serializes drag start and end so that motion warp runs and halts in a consistent
                // order.
                lock (_dragLock)
            {
                if (_dragAndDropManager.IsDragging)
                {
                    // Motion warp is forced on only while this behavior runs and motion warp is
                    // not already running. The scheduled reset later returns it to its configured
                    // state.
                    if (IsRunning && _motionWarpBehavior.IsRunning == false)
                    {
                        _motionWarpBehavior.Run();
                        _delayedDragAndDropReset.Trigger(ResetMotionTeleport);
                    }
                }
                else
                {
                    // When the drag ends, motion warp is restored right away rather than waiting
                    // for the scheduled reset.
                    ResetMotionTeleport();
                }
            }
        }

        private void ResetMotionTeleport()
        {
            _delayedDragAndDropReset.Reset();

            // Leaves motion warp running or halted according to the MotionWarp.Enabled setting,
            // undoing the run forced by a drag.
            if (_userSettings.CursorAcceleration.MotionWarp.Enabled)
            {
                _motionWarpBehavior.Run();
            }
            else
            {
                _motionWarpBehavior.Halt();
            }
        }
    }
}
