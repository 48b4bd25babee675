/*
 * Warps the mouse cursor onto the screen the user is attending to, when the attention screen
 * changes and the cursor is elsewhere. While running, it listens for display-attention changes and
 * for primary mouse button presses and releases. Each attention change replaces the stored
 * attention data. If the warp process manager reports a held mouse button, or the trigger setting
 * is WarpLock, it then asks that manager to warp to the target from GetWarpTarget. The target is
 * the attended screen's center, or, with the Restore setting, the last warp source the cursor
 * warper recorded for that screen. OnRun seeds the attention data from the cursor's current
 * position before subscribing, and OnHalt removes every subscription.
 */
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.Controlling;
using Tobii.EyeX.Interaction.Foundation.WindowsInputs;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public class MultiMonitorWarpBehavior : MonitorWarpBehaviorBase
    {
        private readonly IMouse _mouse;
        private readonly ITimeProvider _timeProvider;
        private readonly IMouseTriggeredWarpProcessManager _mouseTriggeredWarpProcessManager;
        private readonly ICursorWarper _cursorWarper;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly IDisplayAttentionStream _displayAttentionStream;
        private readonly AtomicBool _primaryMouseDown;
        /// <summary>
        /// Warp target mode, copied from the user's pointer settings in UpdatePointerSettings;
        /// Restore makes GetScreenTarget prefer the last recorded warp source over the screen
        /// center.
        /// </summary>
        private MonitorWarpTarget _target;
        /// <summary>
        /// Latest attention snapshot, replaced by Reset and by every attention-change event;
        /// GetWarpTarget and GetScreenTarget read only this stored copy, never the stream directly.
        /// </summary>
        private DisplayAttentionData _lastDisplayAttentionData;

        protected override string FeatureName => "Multi monitor warp";

        public MultiMonitorWarpBehavior(
            IDisplayAttentionStream displayAttentionStream,
            IMouseFactory mouseFactory,
            ITimeProvider timeProvider,
            IInputEngine inputEngine,
            IInputAcquisitionProfileWrapper inputAcquisitionProfile,
            ICursorWarper cursorWarper,
            ICursorPositionManager cursorPositionManager,
            IMouseTriggeredWarpProcessManager mouseTriggeredWarpProcessManager,
            IStatisticsRecorder statisticsRecorder,
            IUserSettings userSettings) : base(inputEngine, inputAcquisitionProfile, cursorWarper, mouseTriggeredWarpProcessManager, statisticsRecorder, userSettings)
        {
            // A null dependency fails here at construction with a NullReferenceException naming
            // the parameter, rather than later inside an event handler.
            _displayAttentionStream = displayAttentionStream ?? throw new System.NullReferenceException(nameof(displayAttentionStream));
            _mouseTriggeredWarpProcessManager = mouseTriggeredWarpProcessManager ?? throw new System.NullReferenceException(nameof(mouseTriggeredWarpProcessManager));
            _timeProvider = timeProvider ?? throw new System.NullReferenceException(nameof(timeProvider));
            _cursorWarper = cursorWarper ?? throw new System.NullReferenceException(nameof(cursorWarper));
            _cursorPositionManager = cursorPositionManager ?? throw new System.NullReferenceException(nameof(cursorPositionManager));

            _primaryMouseDown = new AtomicBool(false);
            // The mouse is created with the AnyExceptVirtual source filter but only starts
            // delivering events after OnRun calls Register.
            _mouse = mouseFactory.Create(EventSourceType.AnyExceptVirtual);
        }

        protected override CursorWarpTarget GetWarpTarget()
        {
            // While the behavior is suspended every request resolves to Invalid, so the process
            // manager is still called but gets nothing to warp to.
            if (IsSuspended)
            {
                return CursorWarpTarget.Invalid;
            }

            if (!_lastDisplayAttentionData.AttentionScreen.HasValue)
            {
                return CursorWarpTarget.Invalid;
            }

            var target = Vector2.Zero;
            // GetScreenTarget fills target by reference; a false result means no screen target
            // could be chosen.
            if (!GetScreenTarget(ref target))
            {
                return CursorWarpTarget.Invalid;
            }

            // Without a known cursor position there is no way to tell whether the cursor already
            // sits on the attended screen, so no warp is produced.
            var sourcePositionNullable = _cursorPositionManager.CurrentPosition;
            if (sourcePositionNullable == null)
            {
                return CursorWarpTarget.Invalid;
            }

            var sourcePosition = sourcePositionNullable.Value;

            // The attended screen's device bounds serve both as the containment test below and as
            // the bounds handed to the warp target.
            var screenBoundary = _lastDisplayAttentionData.AttentionScreen.Value.DeviceBounds.ToNewRectangle();

            // Do not warp if the cursor is already on the current screen.
            if (screenBoundary.Contains(sourcePosition))
            {
                return CursorWarpTarget.Invalid;
            }

            // For example, with the cursor at (100, 100) on one screen and attention on another
            // screen whose bounds exclude that point, the result carries the center or restored
            // point of the attended screen.
            return new CursorWarpTarget(target, screenBoundary, screenBoundary, Rectangle.Max, true);
        }

        private bool GetScreenTarget(ref Vector2 target)
        {
            if (!_lastDisplayAttentionData.AttentionScreen.HasValue)
            {
                return false;
            }

            // In Restore mode a screen with no recorded warp source falls through to the center
            // case below, so a target is still produced.
            if (_target == MonitorWarpTarget.Restore)
            {
                if (_cursorWarper.TryGetLastWarpSourceForScreen(_lastDisplayAttentionData.AttentionScreen.Value, out var t))
                {
                    target = t;
                    return true;
                }
            }

            var b = _lastDisplayAttentionData.AttentionScreen.Value.DeviceBounds;
            target = b.Center;
            return true;
        }

        protected override void OnButtonRelease()
        {
        }

        protected override void OnRun()
        {
            // The base class starts first, then the stored attention data is reset before any
            // subscription can deliver events.
            base.OnRun();

            // Seeds the snapshot with the attention data for the point under the cursor; if the
            // position is unknown, a freshly constructed DisplayAttentionData is stored instead.
            Reset();

            _mouse.Register();
            _mouse.MouseDown += MouseOnMouseDown;
            _mouse.MouseUp += MouseOnMouseUp;

            _primaryMouseDown.Set(false);
            _displayAttentionStream.DisplayAttentionChanged += OnDisplayAttentionChanged;
        }

        private void OnDisplayAttentionChanged(object sender, DisplayAttentionChangeEvent e)
        {
            EvaluateWarp(e);
        }

        protected override void OnHalt()
        {
            // Teardown mirrors OnRun: mouse and attention handlers are removed before base.OnHalt
            // runs.
            _mouse.Unregister();
            _mouse.MouseDown -= MouseOnMouseDown;
            _mouse.MouseUp -= MouseOnMouseUp;

            _displayAttentionStream.DisplayAttentionChanged -= OnDisplayAttentionChanged;
            base.OnHalt();
        }

        private void MouseOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Data.Button == MouseButton.Primary)
            {
                _primaryMouseDown.Set(true);
            }
        }

        private void MouseOnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Data.Button == MouseButton.Primary)
            {
                _primaryMouseDown.Set(false);
            }
        }

        private void Reset()
        {
            var currentPositionNullable = _cursorPositionManager.CurrentPosition;
            _lastDisplayAttentionData = currentPositionNullable != null ? _displayAttentionStream.GetDisplayAttentionDataFromPoint(currentPositionNullable.Value) : new DisplayAttentionData();
        }

        private void EvaluateWarp(DisplayAttentionChangeEvent e)
        {
            // Stored before the trigger checks so that later GetWarpTarget calls use the newest
            // screen even when no warp is requested now.
            _lastDisplayAttentionData = e.Data;

            // Both branches make the same request, with a velocity check and without preempting a
            // running warp; only the condition that allows it differs.
            if (_mouseTriggeredWarpProcessManager.IsMouseButtonHeld)
            {
                _mouseTriggeredWarpProcessManager.RequestWarpTo(GetWarpTarget(), checkVelocity: true, preempt: false);
            }
            else if (Trigger == InputTrigger.WarpLock)
            {
                _mouseTriggeredWarpProcessManager.RequestWarpTo(GetWarpTarget(), checkVelocity: true, preempt: false);
            }
        }

        /// <summary>
        /// The trigger and shortcut come from the multi-monitor warp section of the user settings,
        /// as read by the base class.
        /// </summary>
        protected override InputTrigger TriggerFromSetting(IUserSettings userSettings)
        {
            return userSettings.Pointers.MultiMonitorMouseWarp.Trigger;
        }

        protected override string ShortcutFromSetting(IUserSettings userSettings)
        {
            return userSettings.Pointers.MultiMonitorMouseWarp.Shortcut;
        }

        protected override void UpdatePointerSettings(PointersSettings pointerSettings)
        {
            _target = pointerSettings.MultiMonitorMouseWarp.Target;
        }
    }
}
