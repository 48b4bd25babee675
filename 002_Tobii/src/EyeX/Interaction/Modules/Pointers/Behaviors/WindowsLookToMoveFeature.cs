/*
 * Lets the user move a window to another display by pressing the right mouse button on its title
 * bar, turning their head toward another screen and releasing the button. A qualifying
 * right-button press starts a session. The session suspends Suspendable, attaches mouse-up,
 * mouse-move and input-history handlers, asks the attention model for the origin region and
 * attaches to the head-rotation and display-attention streams. Each rotation message runs the
 * attention model and, once the trigger period has passed, refreshes a preview. Releasing the
 * button may move the window and warp the cursor. Too much mouse movement or the cancel key ends
 * the session early through Reset.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Foundation;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Experience.Streaming.Domain.Messaging;
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedHeadPose;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Timing;
using static Tobii.Tech.NETCommon.Threading.Concurrent;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    /// <summary>
    /// Outside a session only the mouse-down handler is attached. Every other handler and stream
    /// subscription exists from a qualifying press until Reset.
    /// </summary>
    public class WindowsLookToMoveFeature : RunnableBase
    {
        private readonly IAvailabilityStream<HeadRotationData> _aggregatedHeadRotationStream;
        private readonly IMouseAnalyzer _mouseAnalyzer;
        private readonly ITimeProvider _timeProvider;
        private readonly IWindowMover _windowMover;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IMouse _mouse;
        private readonly IInputEngine _inputEngine;
        private readonly ICursorWarper _cursorWarper;
        private readonly User32Facade _user32Facade;
        private readonly IAvailabilityStream<DisplayAttentionData> _displayAttentionStream;

        private readonly WindowFinder _windowFinder;
        private readonly IAttentionModel _attentionModel;

        /// <summary>
        /// Holds the region last passed to the preview. It is cleared on each press, so the first
        /// processed rotation of a session always previews once a region exists.
        /// </summary>
        private IScreenRegion _currentScreenRegion;
        /// <summary>
        /// Holds the region that Begin returned for the window's position. A move happens only when
        /// the attended region differs from it.
        /// </summary>
        private IScreenRegion _originScreenRegion;
        /// <summary>
        /// Compared against the squared length of recent movement, not the length. A setting of 100
        /// cancels once the mouse travels more than 10 units within the period.
        /// </summary>
        private int _mouseMovementThreshold;
        private TimeSpan _mouseMovementThresholdPeriod;
        private KeyInputTriggerBase _cancelTrigger;
        private TimeSpan _triggerThresholdPeriod;
        /// <summary>
        /// Marks the start of the trigger period. Both Preview, through the rotation handler, and
        /// the move in OnMouseUp wait until this much time has elapsed.
        /// </summary>
        private MonotonicTimestamp _mouseDownTimestamp;
        private AttentionModelStatus _attentionModelStatus;
        /// <summary>
        /// Holds the status last previewed, so a status change alone also refreshes the preview.
        /// </summary>
        private AttentionModelStatus _currentAttentionModelStatus;
        /// <summary>
        /// Passed to SingleThreadInvoke around processing and previewing. Reset also takes it while
        /// it cancels the preview and clears the window finder.
        /// </summary>
        private readonly object _processLock = new object();

        /// <summary>
        /// When true, the preview is asked to show an error whenever the model status is not Ok.
        /// </summary>
        private bool _displayPreviewError = false;

        protected override string FeatureName => "Windows look to move";
        public ISuspendable Suspendable { get; set; }

        private DisplayAttentionData _displayAttentionData;

        /// <summary>
        /// These endpoints are built once and attached to their streams on every press, then
        /// detached in Reset.
        /// </summary>
        private readonly InboundEndpoint<DisplayAttentionData> _displayAttentionStreamEndpoint;
        private readonly InboundEndpoint<HeadRotationData> _aggregatedHeadRotationEndpoint;
        private readonly SettingsUpdateHandler _settingsUpdateHandler;

        public WindowsLookToMoveFeature(IMouseFactory mouseFactory,
                                        IAvailabilityStream<HeadRotationData> aggregatedHeadRotationStream,
                                        IAvailabilityStream<DisplayAttentionData> displayAttentionStream,
                                        User32Facade user32Facade,
                                        IAttentionModel attentionModel,
                                        IMouseAnalyzer mouseAnalyzer,
                                        IUserSettings userSettings,
                                        ITimeProvider timeProvider,
                                        IWindowMover windowMover,
                                        IStatisticsRecorder statisticsRecorder,
                                        IInputEngine inputEngine,
                                        ICursorWarper cursorWarper)
            : base(null)
        {
            _mouse = mouseFactory.Create(EventSourceType.Raw);

            _aggregatedHeadRotationStream = aggregatedHeadRotationStream;
            _mouseAnalyzer = mouseAnalyzer ?? throw new NullReferenceException(nameof(mouseAnalyzer));
            _displayAttentionStream = displayAttentionStream ?? throw new NullReferenceException(nameof(displayAttentionStream));

            _windowFinder = new WindowFinder(user32Facade);
            _attentionModel = attentionModel ?? throw new NullReferenceException(nameof(attentionModel));
            // Registers UpdateSettings as the callback that fills the threshold, period and
            // cancel-trigger fields.
            _settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
            _timeProvider = timeProvider ?? throw new NullReferenceException(nameof(timeProvider));
            _windowMover = windowMover ?? throw new NullReferenceException(nameof(windowMover));
            _statisticsRecorder = statisticsRecorder ?? throw new NullReferenceException(nameof(statisticsRecorder));
            _inputEngine = inputEngine ?? throw new NullReferenceException(nameof(inputEngine));
            // Unlike most dependencies, cursorWarper and user32Facade are stored without a null
            // check.
            _cursorWarper = cursorWarper;
            _user32Facade = user32Facade;

            _displayAttentionData = new DisplayAttentionData(_timeProvider.Timestamp);
            _displayAttentionStreamEndpoint = new InboundEndpoint<DisplayAttentionData>(new DirectInvocationExecutor(), HandleMessage);
            _aggregatedHeadRotationEndpoint = new InboundEndpoint<HeadRotationData>(new DirectInvocationExecutor(), HandleMessage);
        }

        /// <summary>
        /// Keeps the latest attention message and passes the attended screen's device name to the
        /// model. The name is null when the message has no screen.
        /// </summary>
        private Task HandleMessage(DisplayAttentionData arg)
        {
            _displayAttentionData = arg;
            _attentionModel.AddAttention(_displayAttentionData.AttentionScreen?.DeviceName);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Every rotation reaches the model, but a preview appears only after the trigger period.
        /// For example, with a 500 ms trigger, a rotation 300 ms after the press updates the status
        /// but shows nothing.
        /// </summary>
        private Task HandleMessage(HeadRotationData arg)
        {
            _attentionModel.AddRotation(arg);
            SingleThreadInvoke(_processLock, () =>
            {
                _attentionModelStatus = _attentionModel.Process();
                if (_timeProvider.Timestamp - _mouseDownTimestamp >= _triggerThresholdPeriod)
                {
                    Preview();
                }
            } );

            return Task.CompletedTask;
        }

        private Task UpdateSettings(IUserSettings userSettings)
        {
            _mouseMovementThreshold = userSettings.Pointers.WindowsLookToMove.MouseMovementThreshold;
            _displayPreviewError = userSettings.Pointers.WindowsLookToMove.DisplayErrorPreview;
            _mouseMovementThresholdPeriod = TimeSpan.FromMilliseconds(userSettings.Pointers.WindowsLookToMove.MouseMovementThresholdPeriodMilliseconds);
            _triggerThresholdPeriod = TimeSpan.FromMilliseconds(userSettings.Pointers.WindowsLookToMove.TriggerThresholdMilliseconds);
            // The cancel trigger is rebuilt on every settings update, so a changed key applies to
            // the next key history.
            SetupCancelTrigger(userSettings.Pointers.WindowsLookToMove.CancelKey);
            return Task.CompletedTask;
        }

        private void SetupCancelTrigger(string key)
        {
            // Builds the trigger from the configured key text so that it fires on the key's
            // pressed state.
            var cancelShortcut = new ShortcutData(key);
            _cancelTrigger = cancelShortcut.CreateTrigger(Tobii.Tech.NETCommon.Input.ButtonState.Pressed);
        }

        protected override Task OnRun()
        {
            // Only the mouse-down handler is attached here. The other handlers are added per
            // session.
            _mouse.Register();
            _mouse.MouseDown += OnMouseDown;

            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            // Reset also ends a session that is still in progress when the feature halts.
            _mouse.Unregister();
            _mouse.MouseDown -= OnMouseDown;

            Reset();
            return Task.CompletedTask;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.Data.Button == MouseButton.Right)
            {
                // A press outside any title bar returns before anything is subscribed, so the rest
                // of the feature stays idle.
                _windowFinder.GetWindowFromCursorPositionTitleBar();
                if (!_windowFinder.WindowFound)
                {
                    return;
                }

                // The timestamp is taken before the streams are attached, so rotation handling
                // measures the trigger period from this press.
                _mouseDownTimestamp = _timeProvider.Timestamp;
                Suspendable?.Suspend();
                _currentScreenRegion = null;
                _mouse.MouseUp += OnMouseUp;
                _mouse.MouseMove += OnMouseMove;
                _inputEngine.InputHistoryUpdated += InputEngineOnInputHistoryUpdated;
                _originScreenRegion = _attentionModel.Begin(_windowFinder.Position);
                _windowMover.Init();
                SubscribeToStreams();
                this.LogInfo($"Starting window move:{_windowFinder.Window}");
            }
        }

        private void OnMouseMove(object sender, MouseMoveEventArgs e)
        {
            _mouseAnalyzer.AddHistory(e);

            // Looks only at the movement within the last period, measured with
            // MonotonicTimestamp.Now rather than the time provider. Deliberate dragging cancels
            // the session, so no preview or move follows.
            if (_mouseAnalyzer.GetMovementSince(MonotonicTimestamp.Now() - _mouseMovementThresholdPeriod).SquaredLength() > _mouseMovementThreshold)
            {
                this.LogInfo($"Canceling window move:{_windowFinder.Window}");
                Reset();
            }
        }

        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.Data.Button == MouseButton.Right)
            {
                // Any right-button release ends the session through Reset below, whether or not a
                // move happened.
                if (_windowFinder.WindowFound)
                {
                    // Moves only when the model has a region, that region differs from the origin,
                    // and the press has been held at least the trigger period.
                    if (_attentionModel.Region != null && _attentionModel.Region != _originScreenRegion &&
                        _timeProvider.Timestamp - _mouseDownTimestamp >= _triggerThresholdPeriod)
                    {
                        _windowMover.Move(_windowFinder.Window, _attentionModel.Region, _originScreenRegion);

                        var windowsRect = new Win32Rect();
                        if (_user32Facade.GetWindowRect(_windowFinder.Window, ref windowsRect))
                        {
                            // Aims at the horizontal centre of the moved window, half a caption
                            // height below its top. For example, with left 100, width 800, top 50
                            // and caption height 22, the target is (500, 61).
                            var cursorTarget = new System.Windows.Point(windowsRect.Left + windowsRect.Width / 2,
                                windowsRect.Top + SystemInformation.CaptionHeight / 2);

                            // The target region's work area is passed as both the source and the
                            // destination area.
                            _cursorWarper.WarpTo(cursorTarget, _attentionModel.Region.WorkArea, _attentionModel.Region.WorkArea);
                        }
                        // The statistic is recorded only when a move was attempted, even if
                        // reading the window rectangle failed.
                        _statisticsRecorder.Record("windowslooktomove.move");
                    }
                }

                Reset();
            }
        }

        private void Preview()
        {
            if (_windowFinder.WindowFound && _attentionModel.Region != null)
            {
                // Calls the mover only when the region or the status has changed since the last
                // preview, so repeated rotations with the same result cause no redraw.
                if (_attentionModel.Region != _currentScreenRegion || _attentionModelStatus != _currentAttentionModelStatus)
                {
                    _windowMover.Preview(_windowFinder.Window, _attentionModel.Region, _originScreenRegion, _displayPreviewError && _attentionModelStatus != AttentionModelStatus.AttentionModelStatusOk);
                    _currentScreenRegion = _attentionModel.Region;
                    _currentAttentionModelStatus = _attentionModelStatus;
                }
            }
        }

        private void SubscribeToStreams()
        {
            _aggregatedHeadRotationStream.Publisher.Attach(_aggregatedHeadRotationEndpoint);
            _displayAttentionStream.Publisher.Attach(_displayAttentionStreamEndpoint);
        }
        private void UnsubscribeToStreams()
        {
            _displayAttentionStream.Publisher.Detach(_displayAttentionStreamEndpoint);
            _aggregatedHeadRotationStream.Publisher.Detach(_aggregatedHeadRotationEndpoint);
        }

        private void InputEngineOnInputHistoryUpdated(object sender, InputHistoryEventArgs e)
        {
            // The trigger checks the whole input history on each update. When the cancel key
            // registers as pressed, the session ends without a move.
            if (_cancelTrigger.Update(e.History))
            {
                this.LogDebug($"Canceling window move:{_windowFinder.Window}");
                Reset();
            }
        }

        /// <summary>
        /// Undoes everything the mouse-down handler set up. It is reached from a release, excess
        /// movement, the cancel key and OnHalt.
        /// </summary>
        private void Reset()
        {
            _mouse.MouseUp -= OnMouseUp;
            _mouse.MouseMove -= OnMouseMove;
            UnsubscribeToStreams();
            _inputEngine.InputHistoryUpdated -= InputEngineOnInputHistoryUpdated;
            // The lock keeps a rotation's processing and preview from interleaving with cancelling
            // the preview and clearing the window finder.
            lock (_processLock)
            {
                _windowMover.CancelPreview(_windowFinder.Window);
                _windowFinder.Reset();
            }
            Suspendable?.Resume();
            // Replaces any stale attention message with a fresh one stamped at the current time.
            _displayAttentionData = new DisplayAttentionData(_timeProvider.Timestamp);
        }

        protected override void DisposeManagedResources()
        {
            // Halts a running feature first, so handlers and streams are detached before the
            // settings handler is disposed.
            if (IsRunning)
            {
                OnHalt();
            }
            _settingsUpdateHandler.Dispose();
        }
    }
}
