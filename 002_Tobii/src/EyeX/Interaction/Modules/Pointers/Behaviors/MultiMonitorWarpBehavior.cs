/*
 * Moves the mouse cursor to whichever monitor the user is looking at. Display attention and
 * display id messages arrive through two inbound endpoints, which OnRun attaches and OnHalt
 * detaches. Each message overwrites the cached value and calls EvaluateWarp, which asks the
 * mouse-triggered warp process manager to warp when a mouse button is held or the trigger is
 * automatic. GetWarpTarget turns the cached attention screen into a target point, either the last
 * warp source recorded for that screen or the screen's centre, and yields Invalid whenever a warp
 * would not move the cursor to another screen. User settings supply the trigger, the shortcut and
 * the target mode.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.Extensions;
using Tobii.EyeX.Interaction.Foundation.Input;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Pointers;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.DisplayId;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors;
public class MultiMonitorWarpBehavior : MonitorWarpBehaviorBase {
    private readonly IMouse _mouse;
    private readonly ITimeProvider _timeProvider;
    private readonly IMouseTriggeredWarpProcessManager _mouseTriggeredWarpProcessManager;
    private readonly ICurrentScreenConfigurationProvider _currentScreenConfigurationProvider;
    private readonly ICursorWarper _cursorWarper;
    private readonly IAvailabilityStream<DisplayAttentionData> _displayAttentionStream;
    private readonly IAvailabilityStream<DisplayId> _displayIdStream;
    private readonly InboundEndpoint<DisplayAttentionData> _displayAttentionStreamEndpoint;
    private readonly InboundEndpoint<DisplayId> _displayIdStreamEndpoint;
    private readonly ICursorPositionManager _cursorPositionManager;
    /// <summary>
    /// Latest display id from the stream; it keeps its default value until the first message
    /// arrives, and Reset passes it when seeding attention data from the cursor position.
    /// </summary>
    private DisplayId _lastDisplayId;
    /// <summary>
    /// Target mode copied from pointer settings in UpdatePointerSettings; only Last changes
    /// GetScreenTarget's choice, and any other value falls back to the screen centre.
    /// </summary>
    private MonitorWarpTarget _target;
    /// <summary>
    /// Latest attention data, read by both GetWarpTarget and GetScreenTarget; Reset seeds it on
    /// each run and every attention message replaces it.
    /// </summary>
    private DisplayAttentionData _lastDisplayAttentionData;
    /// <summary>
    /// Set on primary button down and cleared on primary button up; OnRun also clears it at the
    /// start of each run.
    /// </summary>
    private readonly AtomicBool _primaryMouseDown;

    protected override string FeatureName => "Multi monitor warp";

    public MultiMonitorWarpBehavior(
        IAvailabilityStream<DisplayAttentionData> displayAttentionStream,
        IAvailabilityStream<DisplayId> displayIdStream,
        IMouseFactory mouseFactory,
        ITimeProvider timeProvider,
        IInputEngine inputEngine,
        IInputAcquisitionProfileWrapper inputAcquisitionProfile,
        ICursorWarper cursorWarper,
        ICursorPositionManager cursorPositionManager,
        IMouseTriggeredWarpProcessManager mouseTriggeredWarpProcessManager,
        IStatisticsRecorder statisticsRecorder,
        IUserSettings userSettings,
        ICurrentScreenConfigurationProvider currentScreenConfigurationProvider)
        : base(
            inputEngine,
            inputAcquisitionProfile,
            cursorWarper,
            mouseTriggeredWarpProcessManager,
            statisticsRecorder,
            userSettings) {
        _displayAttentionStream = displayAttentionStream ?? throw new NullReferenceException(nameof(displayAttentionStream));
        _displayIdStream = displayIdStream;
        _mouseTriggeredWarpProcessManager = mouseTriggeredWarpProcessManager ?? throw new NullReferenceException(nameof(mouseTriggeredWarpProcessManager));
        _currentScreenConfigurationProvider = currentScreenConfigurationProvider;
        _timeProvider = timeProvider ?? throw new NullReferenceException(nameof(timeProvider));
        _cursorWarper = cursorWarper ?? throw new NullReferenceException(nameof(cursorWarper));
        _cursorPositionManager = cursorPositionManager ?? throw new NullReferenceException(nameof(cursorPositionManager));
        _primaryMouseDown = new AtomicBool(false);
        // The mouse listens to both raw and externally injected events, so button presses from
        // either source update the primary-button flag.
        _mouse = mouseFactory.Create(EventSourceType.Raw | EventSourceType.InjectedExternally);

        // Each endpoint routes to the HandleMessage overload that matches its payload type; the
        // endpoints are created once here and attached or detached on every run and halt.
        _displayAttentionStreamEndpoint = new InboundEndpoint<DisplayAttentionData>(
            new DirectInvocationExecutor(), HandleMessage);
        _displayIdStreamEndpoint = new InboundEndpoint<DisplayId>(
            new DirectInvocationExecutor(), HandleMessage);
    }

    /// <summary>
    /// Caches the newest attention data before evaluating, so GetWarpTarget works from the screen
    /// in this message.
    /// </summary>
    private Task HandleMessage(DisplayAttentionData arg) {
        _lastDisplayAttentionData = arg;
        EvaluateWarp();
        return Task.CompletedTask;
    }

    /// <summary>
    /// A new display id alone can trigger a warp decision, which is evaluated against the cached
    /// attention data rather than fresh gaze.
    /// </summary>
    private Task HandleMessage(DisplayId arg) {
        _lastDisplayId = arg;
        EvaluateWarp();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns Invalid when the behaviour is suspended, when no screen has attention, when there is
    /// no cursor position, or when the cursor already lies on the attended screen. Example: with
    /// the cursor on the left monitor and attention on the right monitor, this yields a target on
    /// the right monitor.
    /// </summary>
    protected override CursorWarpTarget GetWarpTarget() {
        if (IsSuspended) {
            return CursorWarpTarget.Invalid;
        }
        if (!_lastDisplayAttentionData.AttentionScreen.HasValue) {
            return CursorWarpTarget.Invalid;
        }

        var target = Vector2.Zero;
        // GetScreenTarget fills target through ref; it returns false only when no attention screen
        // exists, which the check above already rules out.
        var hasTarget = GetScreenTarget(ref target);
        if (!hasTarget) {
            return CursorWarpTarget.Invalid;
        }

        var currentPosition = _cursorPositionManager.CurrentPosition;
        if (!(currentPosition.HasValue)) {
            return CursorWarpTarget.Invalid;
        }
        var currentAttentionScreenBoundaries = _lastDisplayAttentionData.AttentionScreen.Value.DeviceBounds.ToNewRectangle();
        // Warping is skipped while the cursor is inside the attended screen, so repeated attention
        // messages for the same screen cause no movement.
        if (currentAttentionScreenBoundaries.Contains(currentPosition.Value)) {
            return CursorWarpTarget.Invalid;
        }

        this.LogDebug($"Warp target {target}");
        // The attended screen's bounds are passed for both boundary arguments.
        return new CursorWarpTarget(target, currentAttentionScreenBoundaries, currentAttentionScreenBoundaries, Rectangle.Max, true);
    }

    /// <summary>
    /// When the target mode is Last, prefers the last warp source the cursor warper recorded for
    /// the attended screen. Otherwise, or when no source is recorded, it uses the centre of the
    /// screen's device bounds; for example, a screen spanning x 1920–3840 and y 0–1080 gives (2880,
    /// 540).
    /// </summary>
    private bool GetScreenTarget(ref Vector2 target) {
        var hasTarget = false;

        if (!_lastDisplayAttentionData.AttentionScreen.HasValue) {
            return false;
        }

        switch (_target) {
            case MonitorWarpTarget.Last when _cursorWarper.TryGetLastWarpSourceForScreen(_lastDisplayAttentionData.AttentionScreen.Value, out var lastWarpSource): {
                hasTarget = true;
                target = lastWarpSource;
                break;
            }
        }

        if (!hasTarget) {
            target = _lastDisplayAttentionData.AttentionScreen.Value.DeviceBounds.Center;
        }

        return true;
    }

    protected override void OnButtonRelease() {
        // this behaviour does not respond to button release
    }

    /// <summary>
    /// Reset seeds attention data and the primary-button flag is cleared before the endpoints are
    /// attached, so the first message is evaluated against fresh state.
    /// </summary>
    protected override async Task OnRun() {
        await base.OnRun();

        Reset();

        _mouse.Register();
        _mouse.MouseDown += MouseOnMouseDown;
        _mouse.MouseUp += MouseOnMouseUp;
        _primaryMouseDown.Set(false);

        await _displayAttentionStream.Publisher.Attach(_displayAttentionStreamEndpoint);
        await _displayIdStream.Publisher.Attach(_displayIdStreamEndpoint);
    }

    /// <summary>
    /// Removes the mouse and stream inputs that OnRun added, and only then lets the base class
    /// halt.
    /// </summary>
    protected override async Task OnHalt() {
        _mouse.Unregister();
        _mouse.MouseDown -= MouseOnMouseDown;
        _mouse.MouseUp -= MouseOnMouseUp;

        _displayAttentionStream.Publisher.Detach(_displayAttentionStreamEndpoint);
        _displayIdStream.Publisher.Detach(_displayIdStreamEndpoint);
        await base.OnHalt();
    }

    private void MouseOnMouseDown(object sender, MouseButtonEventArgs e) {
        if (e.Data.Button == MouseButton.Primary) {
            _primaryMouseDown.Set(true);
        }
    }

    private void MouseOnMouseUp(object sender, MouseButtonEventArgs e) {
        if (e.Data.Button == MouseButton.Primary) {
            _primaryMouseDown.Set(false);
        }
    }

    /// <summary>
    /// Builds attention data for the screen under the cursor from the current timestamp and the
    /// last known display id; with no cursor position it falls back to a default
    /// DisplayAttentionData.
    /// </summary>
    private void Reset() {
        var currentPosition = _cursorPositionManager.CurrentPosition;
        _lastDisplayAttentionData = currentPosition != null
            ? _currentScreenConfigurationProvider.Current.GetDisplayAttentionDataFromPoint(
                _timeProvider.Timestamp,
                currentPosition.Value,
                _lastDisplayId)
            : new DisplayAttentionData();
    }

    /// <summary>
    /// A mouse button held according to the warp process manager forces a request whatever the
    /// trigger is; otherwise only the Automatic trigger requests one. The request may carry
    /// CursorWarpTarget.Invalid.
    /// </summary>
    private void EvaluateWarp() {
        if (_mouseTriggeredWarpProcessManager.IsMouseButtonHeld) {
            _mouseTriggeredWarpProcessManager.RequestWarpTo(GetWarpTarget());
        } else {
            if (Trigger == InputTrigger.Automatic) {
                _mouseTriggeredWarpProcessManager.RequestWarpTo(GetWarpTarget());
            }
        }
    }

    /// <summary>
    /// The trigger, shortcut and target mode all come from the MultiMonitorMouseWarp section of the
    /// pointer settings.
    /// </summary>
    protected override InputTrigger TriggerFromSetting(IUserSettings userSettings) {
        return userSettings.Pointers.MultiMonitorMouseWarp.Trigger;
    }

    protected override string ShortcutFromSetting(IUserSettings userSettings) {
        return userSettings.Pointers.MultiMonitorMouseWarp.Shortcut;
    }

    protected override void UpdatePointerSettings(PointersSettings pointerSettings) {
        _target = pointerSettings.MultiMonitorMouseWarp.Target;
    }
}
