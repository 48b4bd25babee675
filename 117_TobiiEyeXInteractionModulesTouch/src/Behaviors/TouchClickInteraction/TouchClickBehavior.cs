/*
 * Turns a one-finger touchpad hold into a click placed by gaze. When the touchpad state machine
 * reports a finger held after a finger down and the gaze is valid, a point appears at the gaze or
 * at a snapping target. Finger movement then nudges that point, and lifting the finger clicks
 * there. The work runs on a dedicated dispatcher thread created in OnRun: touchpad, gaze and
 * input-history events are marshalled onto it, and view-model updates go to the UI dispatcher.
 * _currentSnappingState moves from Awaiting to Loaded in LaunchTouchClick, to Dragging in
 * EnterDraggingState, and back to Awaiting in EndTouchClick, which unsubscribes the per-click
 * handlers and resets the throttled timers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Snapping;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Core.ViewModels;
using Tobii.EyeX.Interaction.Core.Visualizers;
using Tobii.EyeX.Interaction.Modules.TouchPad.Extensions;
using Tobii.EyeX.Interaction.Modules.TouchPad.States;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Touchpad;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Input.Threading;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API.FilteredCombinedAdvancedGaze;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors.TouchClickInteraction
{
    /// <summary>
    /// While a click is open it holds the touchpad through AcquireTouchPad and hides the cursor
    /// through ConcealMouse. Both raise change events for the touchpad device and the cursor
    /// conceal manager, which are registered in OnRun.
    /// </summary>
    public class TouchClickBehavior : RunnableBase, IAcquireTouchPad, IKnowIfRunning, IConcealMouse
    {
        private const int CancelationTime = 50;
        /// <summary>
        /// Delays in milliseconds for the throttled invokers. WarpDelay does two jobs: it defers
        /// the first cursor move after launch, and it sets the minimum time a click must be open
        /// before a finger release counts. GazeLeaveDelay is how long gaze may stay outside the
        /// dead zone, and RightClickDelay defers the right click after a second-finger tap.
        /// </summary>
        private const int WarpDelay = 50;
        private const int GazeLeaveDelay = 200;
        private const int RightClickDelay = 100;

        /// <summary>
        /// Created on the first OnRun and reused on later runs. Handlers post their work to its
        /// dispatcher, so the click state below changes on this thread.
        /// </summary>
        private DispatcherWorkerThread _touchClickThread;

        /// <summary>
        /// Awaiting means no click is open, Loaded means the point is shown and follows the finger,
        /// and Dragging means the left button is held through the drag state manager.
        /// </summary>
        private enum InternalTouchSnappingState
        {
            Awaiting,
            Loaded,
            Dragging
        }

        /// <summary>
        /// Chosen in ReadSettings. Warp only moves the cursor to the target, while Ajdustable shows
        /// a point the finger can adjust before clicking.
        /// </summary>
        private enum TouchClickMode
        {
            Ajdustable,
            Warp
        }

        private readonly IGazeManager _gazeManager;
        private readonly ITouchPadStateMachine _touchPadStateMachine;
        private readonly ITouchpadService _touchpadService;
        private readonly ITouchpadEvents _touchpadEvents;
        private readonly IEyeTrackingScreenProvider _screenProvider;
        private readonly IInputEmulationProvider _inputEmulationProvider;
        private readonly ICursorConcealManager _cursorConcealManager;
        private readonly ICursorPositionManager _cursorPositionManager;
        private readonly Dispatcher _uiDispatcher;
        private readonly ITimestamper _timestamper;
        private readonly IInputEngine _inputEngine;
        private readonly IUserSettings _userSettings;
        private readonly DesktopManager _desktopManager;
        private readonly IWindowManager _windowManager;
        private readonly TouchDragStateManager _touchDragStateManager;
        private readonly Tobii.Tech.NETCommon.Input.Mouse.IMouse _mouse;
        private readonly NativeScreenshotProvider _screenshotProvider;
        private readonly IMouseButtonsStateProvider _mouseButtonsStateProvider;
        private readonly ITouchVisualization _touchVisualization;
        private readonly ISnappingAssistant _snappingAssistant;
        private readonly IStatisticsRecorder _statisticsRecorder;
        /// <summary>
        /// Evaluated on each ReadSettings call; when it returns false, Warp mode is forced.
        /// </summary>
        private readonly Func<bool> _canRunInAdjustableMode;
        private MouseClickWithDelayedRelease _mouseClickWithDelayedRelease;

        /// <summary>
        /// Single-shot timers on the touch click thread; ResetTimers clears all of them when a
        /// click ends.
        /// </summary>
        private IThrottledDispatcherInvoker _delayedGazeLeave;
        private IThrottledDispatcherInvoker _delayTouchClick;
        private IThrottledDispatcherInvoker _delayWarpCursor;
        private IThrottledDispatcherInvoker _delayRightClick;
        private InternalTouchSnappingState _currentSnappingState = InternalTouchSnappingState.Awaiting;
        private TouchClickMode _clickMode = TouchClickMode.Ajdustable;
        /// <summary>
        /// Last finger delta recorded while the finger was outside _touchpadSafetyRegion. It is
        /// used to tell a fast slide off the pad from a plain lift.
        /// </summary>
        private TimestampedVector2 _latestDeltaCloseToEdge;
        private ITouchClickVisualization _touchClickViewModel;

        /// <summary>
        /// Current click point in screen pixels. It starts at _startPoint and accumulates the
        /// scaled finger deltas.
        /// </summary>
        private Vector2 _analogPoint;
        private Vector2 _startPoint;
        /// <summary>
        /// Normalized touchpad position of the first move event of a click. It stays null until
        /// then and is cleared by EndTouchClick.
        /// </summary>
        private Vector2? _startFingerPosition;
        /// <summary>
        /// Normalized touchpad travel per axis that fades the circle completely; both values are
        /// set from _startFingerPosition on the first move.
        /// </summary>
        private double _distanceX;
        private double _distanceY;

        private OneFingerHeldState _oneFingerHeldState;
        private FlickDetectionBehavior _flickBehavior;

        private double _mouseSpeed;
        private double _analogRadius;
        private double _startTimestamp;
        private double _outerGazeRadius;
        private double _innerGazeRadius;
        private double _delayActivationTime;
        private double _touchClickSensitivity;
        /// <summary>
        /// Length of the previous normalized delta, read only by the poor-quality touchpad check in
        /// OnFingerMove.
        /// </summary>
        private double _previousDeltaLength;
        private int _mouseUpDelayMs;

        private bool _acquireTouchPad;
        private Rectangle _touchpadSafetyRegion;

        public event EventHandler AcquireTouchPadChanged = (a, b) => { };

        private bool _concealMouse;

        public event EventHandler ConcealMouseChanged = (a, b) => { };

        public TouchClickBehavior(IGazeManager gazeManager, ITouchPadStateMachine touchPadStateMachine, ITouchpadService touchpadService,
            ITouchpadEvents touchpadEvents,
            IEyeTrackingScreenProvider screenProvider,
            IInputEmulationProvider inputEmulationProvider,
            ICursorConcealManager cursorConcealManager,
            ICursorPositionManager cursorPositionManager,
            Dispatcher uiDispatcher,
            ITimestamper timestamper,
            IInputEngine inputEngine,
            IUserSettings userSettings,
            DesktopManager desktopManager,
            IWindowManager windowManager,
            TouchDragStateManager touchDragStateManager,
            IMouseFactory mouseFactory,
            NativeScreenshotProvider screenshotProvider,
            IAvailabilityController availabilityController,
            IMouseButtonsStateProvider mouseButtonsStateProvider,
            ITouchVisualization touchVisualization,
            ISnappingAssistant snappingAssistant,
            IStatisticsRecorder statisticsRecorder)
        {
            _gazeManager = gazeManager;
            _touchPadStateMachine = touchPadStateMachine;
            _touchpadService = touchpadService;
            _touchpadEvents = touchpadEvents;
            _screenProvider = screenProvider;
            _inputEmulationProvider = inputEmulationProvider;
            _cursorConcealManager = cursorConcealManager;
            _cursorPositionManager = cursorPositionManager;
            _uiDispatcher = uiDispatcher;
            _timestamper = timestamper;
            _inputEngine = inputEngine;
            _userSettings = userSettings;
            _desktopManager = desktopManager;
            _windowManager = windowManager;
            _touchDragStateManager = touchDragStateManager;
            // Mouse with a raw event source, registered in OnRun and unregistered in OnHalt; the
            // delayed-release clicker sends its clicks through it.
            _mouse = mouseFactory.Create(EventSourceType.Raw);
            _screenshotProvider = screenshotProvider;
            _mouseButtonsStateProvider = mouseButtonsStateProvider;
            _touchVisualization = touchVisualization;
            _snappingAssistant = snappingAssistant;
            _statisticsRecorder = statisticsRecorder;
            // Touchpad positions are normalized to 0..1. The region is the unit square inflated by
            // -0.08 horizontally and -0.1 vertically, and finger positions outside it count as
            // close to an edge.
            _touchpadSafetyRegion = new Rectangle(Vector2.Zero, Vector2.One);
            _touchpadSafetyRegion.Inflate(-0.1 * 0.8, -0.1);
            _canRunInAdjustableMode = availabilityController.CreateIsEnabledFunc<TouchClickWarpInstantlySettings>();
        }

        protected override string FeatureName => "Touch click";

        public string Name => FeatureName;

        public bool AcquireTouchPad
        {
            get { return _acquireTouchPad; }
            set
            {
                // Raises AcquireTouchPadChanged only on a real change, so the repeated false
                // writes from EndTouchClick stay silent.
                if (value == _acquireTouchPad)
                {
                    return;
                }

                _acquireTouchPad = value;
                AcquireTouchPadChanged(this, null);
            }
        }

        public bool ConcealMouse
        {
            get { return _concealMouse; }
            set
            {
                // While the ConcealMouse user setting is off, every write is ignored and the value
                // keeps whatever it last held. While the setting is on, the change event fires on
                // every write, even one that does not change the value.
                if (!_userSettings.Touchpad.TouchClick.ConcealMouse)
                {
                    return;
                }

                _concealMouse = value;
                ConcealMouseChanged(this, null);
            }
        }

        /// <summary>
        /// Does nothing when there is no touchpad device. The thread, throttled invokers, view
        /// model and visualization are built only on the first run. Each run blocks on the touch
        /// click thread while it reads the settings and subscribes to settings updates and
        /// state-machine changes, which OnHalt removes again.
        /// </summary>
        protected override Task OnRun()
        {
            var device = _touchpadService.Device;
            if (device == null)
            {
                return Task.CompletedTask;
            }
            _mouse.Register();
            _cursorConcealManager.Register(this);

            if (_touchClickThread == null)
            {
                ((device as IAcquireableTouchpadDevice))?.RegisterAcquirer(this);
                _touchClickThread = new DispatcherWorkerThread("Touch Click thread");
                _delayedGazeLeave = new ThrottledDispatcherInvoker(_touchClickThread.Dispatcher);
                _delayTouchClick = new ThrottledDispatcherInvoker(_touchClickThread.Dispatcher);
                _delayWarpCursor = new ThrottledDispatcherInvoker(_touchClickThread.Dispatcher);
                _delayRightClick = new ThrottledDispatcherInvoker(_touchClickThread.Dispatcher);
                _mouseClickWithDelayedRelease = new MouseClickWithDelayedRelease(_touchClickThread.Dispatcher, _mouse);
                var trackedScreen = _screenProvider.TrackedScreen();
                _flickBehavior = new FlickDetectionBehavior();

                var touchClickSize = CalculateTouchClickSize(trackedScreen.PhysicalDimensions.Width);
                // Logs the visualization size in millimetres; it is converted to X pixels of the
                // tracked screen before it is handed to the view model.
                OutputDebug("Visualization in mm: " + touchClickSize);

                _touchClickViewModel = new TouchClickViewModel(_windowManager, trackedScreen.XPixelsFromMillimeters(touchClickSize), new BrightnessProvider(_screenshotProvider),
                     _timestamper);

                _touchClickViewModel.Init();
                _touchVisualization.Initialize();
            }

            _touchClickThread.Invoke((() =>
            {
                ReadSettings();
                _userSettings.SettingsUpdated += OnUserSettingsUpdated;
                _touchPadStateMachine.StateChanged += OnTouchPadStateChanged;
            }));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Blocks on the touch click thread with Invoke to unsubscribe and end any open click. Only
        /// after that are the cursor conceal registration and the raw mouse released.
        /// </summary>
        protected override Task OnHalt()
        {
            if (_touchpadService.Device == null)
            {
                return Task.CompletedTask;
            }
            _touchClickThread.Invoke(() =>
            {
                _userSettings.SettingsUpdated -= OnUserSettingsUpdated;
                _touchPadStateMachine.StateChanged -= OnTouchPadStateChanged;
                EndTouchClick("Halting touch click.", false);
            });

            _cursorConcealManager.Unregister(this);
            _mouse.Unregister();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Subscribed only while a click is open. Joystick tokens are ignored, and any other new
        /// input while Loaded or Dragging cancels the click.
        /// </summary>
        private void OnInputHistoryUpdated(object sender, InputHistoryEventArgs inputHistoryEventArgs)
        {
            if (inputHistoryEventArgs.History.NewestInputToken is JoystickInputToken)
            {
                return;
            }

            _touchClickThread.InvokeAsync(() =>
            {
                switch (_currentSnappingState)
                {
                    case InternalTouchSnappingState.Awaiting:
                        break;

                    case InternalTouchSnappingState.Loaded:
                    case InternalTouchSnappingState.Dragging:
                        // Other input was made in between fetching touchpad events
                        this.LogDebug(inputHistoryEventArgs.History.NewestInputToken.ToString());
                        EndTouchClick("Unexpected input was received.", false);
                        LogTouchClickCanceled();
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        /// <summary>
        /// Queues the work and returns at once. When the behavior is running, the current click is
        /// ended before ReadSettings picks up the new values.
        /// </summary>
        private Task OnUserSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
        {
            _touchClickThread.InvokeAsync(() =>
            {
                if (IsRunning)
                {
                    EndTouchClick("Settings updated.", false);
                }

                ReadSettings();
            });
            return Task.CompletedTask;
        }

        /// <summary>
        /// Drives the click from touchpad state transitions. The branches are tested in order and
        /// only the first match acts. Gaze is read once, converted to screen pixels, and shared by
        /// all branches.
        /// </summary>
        private void OnTouchPadStateChanged(object sender, TouchPadStateChangedEventArgs e) => _touchClickThread.InvokeAsync(() =>
        {
            var gaze = _gazeManager.LastLightlyFiltered;
            var userGaze = gaze.ToScreenSpace(_screenProvider.TrackedScreen().DeviceBounds);

            // stop dragging if user changes state
            if (e.NewState is PristineState && _currentSnappingState == InternalTouchSnappingState.Dragging)
            {
                EndTouchClick("User stopped dragging", false);
                _touchDragStateManager.StopDragging(() => InputHelper.MouseButtonAction(MouseButton.Left, InputHelper.MouseAction.LeftButtonUp));
            }
            else if (e.NewState is OneFingerDownState && IsGazeInsideDeadZone(userGaze) && _mouseClickWithDelayedRelease.TryStop())
            {
                // if hold mouse left button for dragging, also move cursor.
                EndTouchClick("Started dragging.", false);

                // This branch is reached on a finger down with gaze near the cursor, and only when
                // _mouseClickWithDelayedRelease.TryStop returns true. It turns the touch into a
                // drag instead of a new click.
                EnterDraggingState();
            }

            // touch click is ready to launch
            else if (e.NewState is OneFingerHeldState && e.OldState is OneFingerDownState && _currentSnappingState == InternalTouchSnappingState.Awaiting &&
                     _gazeManager.IsValid(gaze) && !_mouseButtonsStateProvider.ButtonIsHeld() && _desktopManager.IsDefaultDesktopActive())
            {
                // Gaze more than 30 mm outside the tracked screen ends the attempt. Gaze near the
                // cursor waits a delay scaled by distance, and gaze anywhere else launches at
                // once.
                if (IsPointOutsideScreen(userGaze))
                {
                    EndTouchClick("Gaze is outside tracked screen.", false);
                }
                else if (IsGazeInsideDelayZone(userGaze))
                {
                    DelayTouchClick(e, userGaze);
                }
                else
                {
                    LaunchTouchClick((OneFingerHeldState)e.NewState);
                }
            }
            else if (e.NewState is AcquiredState)
            {
                EndTouchClick("Some other function acquired the touchpad and forced touch click to abort.", false);
            }

            // touch click is running
            else if (e.OldState is OneFingerHeldState)
            {
                // A lift counts only when the point is Loaded, no right click is pending and more
                // than WarpDelay (50 ms) has passed since StartTouchClick. Any other transition
                // out of the held state ends the click without clicking.
                if (_currentSnappingState == InternalTouchSnappingState.Loaded && !_delayRightClick.IsRunning &&
                    _timestamper.GetTimestampMs() - _startTimestamp > WarpDelay)
                {
                    if (e.NewState is PristineState)
                    {
                        // If finger has been removed way to fast from the touchpad, cancel
                        if (_timestamper.DeltaTime(_latestDeltaCloseToEdge.Timestamp) < 100)
                        {
                            // Example: an edge delta of length 0.002 recorded 60 ms before the
                            // lift cancels the click. The same delta recorded 150 ms earlier, or a
                            // zero-length one, falls through to the flick check instead.
                            if (_latestDeltaCloseToEdge.Vector2.Length() > 0.001)
                            {
                                EndTouchClick("Finger left the touchpad in speed", false);
                                return;
                            }
                        }

                        // User released the finger while in trigger state
                        if (_flickBehavior.IsStill())
                        {
                            // Clicks first, then ends with wasActivated true so the view model
                            // plays its activation visual instead of hiding.
                            ActivateTouchClick();
                            EndTouchClick("User released finger activate.", true);
                        }
                        else
                        {
                            EndTouchClick("User released while flicking.", false);
                        }
                    }
                    else if (e.NewState is ExhaustedState)
                    {
                        // User performed a fast flick so warp the point back
                        _cursorPositionManager.MoveTo(_analogPoint);
                        EndTouchClick("Went to exhausted stated.", false);
                        LogTouchClickCanceled();
                    }
                }
                else
                {
                    EndTouchClick("Touchpad transitioned in an unexpected way.", false);
                }
            }
        });

        /// <summary>
        /// A physical button press while a click is open cancels it, except while a second-finger
        /// right click is pending.
        /// </summary>
        private void OnTouchPadClicked(object sender, EventArgs e) => _touchClickThread.InvokeAsync(() =>
            {
                if (_delayRightClick.IsRunning)
                {
                    return;
                }
                EndTouchClick("Touchpad click event.", false);
                LogTouchClickCanceled();
            });

        /// <summary>
        /// While a click is open, gaze leaving the dead zone around the point starts a
        /// GazeLeaveDelay (200 ms) timer. Returning before it fires resets the timer, so brief
        /// glances away do not cancel. A timer that is already running is left alone, so the 200 ms
        /// count starts from the first exit.
        /// </summary>
        private void OnGaze(object sender, FilteredCombinedAdvancedGazeData streamData)
            => _touchClickThread.InvokeAsync(() =>
            {
                var gaze = streamData.ToScreenSpace(_screenProvider.TrackedScreen().DeviceBounds);

                if (IsPointOutsideDeadzone(new Vector2(gaze.X, gaze.Y)))
                {
                    if (_delayedGazeLeave.IsRunning)
                    {
                        return;
                    }

                    _delayedGazeLeave.Trigger(() =>
                    {
                        // Warp cursor back to starting position so touch click can be tried again later.
                        _cursorPositionManager.MoveTo(_analogPoint);
                        EndTouchClick("Gazed outside active region.", false);
                        LogTouchClickCanceled();
                    }, GazeLeaveDelay);
                }
                else
                {
                    if (_delayedGazeLeave.IsRunning)
                    {
                        _delayedGazeLeave.Reset();
                    }
                }
            });

        private void OnFingerMove(object sender, TouchpadMoveEventArgs e)
        {
            // Only single-finger moves count. Deltas arrive in normalized touchpad units, and Y is
            // negated before the delta is used on screen.
            if (e.Fingers.FingersDownCount != 1)
            {
                return;
            }

            _touchClickThread.InvokeAsync(() =>
           {
               if (_delayRightClick.IsRunning)
               {
                   return;
               }

               var delta = new Vector2(e.FirstFinger.Delta.X, -e.FirstFinger.Delta.Y);
               // Finger positions outside the safety region record their delta with its timestamp;
               // the lift check in OnTouchPadStateChanged uses it.
               if (!_touchpadSafetyRegion.Contains(e.FirstFinger.Position))
               {
                   _latestDeltaCloseToEdge = new TimestampedVector2(delta, e.FirstFinger.Timestamp);
               }

               // start position should be set here
               if (!_startFingerPosition.HasValue)
               {
                   // Captured on the first move rather than at launch. Each axis uses the larger
                   // remaining side, so a start at X 0.3 gives max(0.3, 0.7) * 0.9 = 0.63.
                   _startFingerPosition = e.FirstFinger.Position;
                    // Lets assume wider touchpads is the norm and therefore reduce the max distance to normalized points close to edges if they are in the the wider half of the touchpad
                    _distanceX = MathHelper.Max(_startFingerPosition.Value.X, 1 - _startFingerPosition.Value.X) * 0.9;
                   _distanceY = MathHelper.Max(_startFingerPosition.Value.Y, 1 - _startFingerPosition.Value.Y) * 0.85;

                   OutputDebug($"Distance thresholds on touchpad: {_distanceX}, {_distanceY}");
               }

               _flickBehavior.AddAndEvaluateTouchpadState(new TimestampedData<double>
               {
                   Data = e.FirstFinger.Delta.Length(),
                   Timestamp = e.FirstFinger.Timestamp
               });

               // hack to solve problem that some touchpad generates bad data so finger down data move really little and another batch with high delta is triggered.
               if (_touchpadService.Device.IsPoorQualityTouchpad() && delta.Length() > 0.03 && _previousDeltaLength < 0.0007)
               {
                   // On a touchpad flagged as poor quality, a jump above 0.03 right after a move
                   // below 0.0007 is handled as a second-finger tap.
                   SecondFingerTapped();
                   return;
               }

               // convert delta to a vector in normalized pixels
               var normalizedDelta = delta;
               // Example: a delta of (0.01, 0.005) on bounds of 1920 x 1080 gives (19.2, 5.4)
               // pixels, which are then scaled by _mouseSpeed and _touchClickSensitivity.
               var physicalSize = _screenProvider.TrackedScreen().DeviceBounds.Size;
               var pixelDelta = normalizedDelta * physicalSize.ToVector2();

               _previousDeltaLength = delta.Length();

                // Compares the integer pixel positions before and after the update. Sub-pixel
                // changes still accumulate in _analogPoint, but they skip the cursor move, the
                // circle update and the dead zone check.
                int previousStampX = (int)_analogPoint.X;
                int previousStampY = (int)_analogPoint.Y;
                _analogPoint.X += pixelDelta.X * _mouseSpeed * _touchClickSensitivity;
                _analogPoint.Y += pixelDelta.Y * _mouseSpeed * _touchClickSensitivity;
                int newStampX = (int)_analogPoint.X;
                int newStampY = (int)_analogPoint.Y;

                if (newStampX == previousStampX && newStampY == previousStampY)
                {
                    return;
                }

                // don't move cursor if movement is throttled
                if (!_delayWarpCursor.IsRunning)
                {
                    _cursorPositionManager.MoveTo(_analogPoint);
                }

               // calculate distance to startpoint and transform that to circle sizes
               var distanceToStart = _startFingerPosition - e.FirstFinger.Position;

               // Each axis fades linearly with finger travel; with _distanceX at 0.63, a travel of
               // 0.315 gives 0.5. The smaller of the two axis values sets the opacity.
               double opacityX = 1 - MathHelper.Clamp(Math.Abs(distanceToStart.Value.X) / _distanceX, 0, 1);
               double opacityY = 1 - MathHelper.Clamp(Math.Abs(distanceToStart.Value.Y) / _distanceY, 0, 1);
               double opacity = MathHelper.Min(opacityX, opacityY);

                // update the variable circle view on the UI thread
                _uiDispatcher.InvokeAsync(() => _touchClickViewModel.MoveTo(_analogPoint, opacity));

                // user has moved outside deadzone, cancel
                if (opacity < 0.075f)
               {
                   EndTouchClick("Moved outside deadzone", false);
               }
           });
        }

        private void OnSecondFingerTapped(object sender, EventArgs e) =>
            _touchClickThread.InvokeAsync(SecondFingerTapped);

        /// <summary>
        /// Active only during a delayed launch, where distinguishable movement cancels the pending
        /// launch. The TryStop check means nothing happens if the timer has already fired;
        /// DelayLaunchTouchClick then removes this handler itself.
        /// </summary>
        private void OnFingerMoveWhileDelaying(object sender, TouchpadMoveEventArgs touchpadMoveArgs)
        {
            _touchClickThread.InvokeAsync(() =>
            {
                if (touchpadMoveArgs.FirstFinger.ContainsDistinguishableMovement() && _delayTouchClick.TryStop())
                {
                    _touchpadEvents.Moved -= OnFingerMoveWhileDelaying;
                    EndTouchClick("Received finger moving while delaying touch click. Canceling touch click.", false);
                }
            });
        }

        /// <summary>
        /// Example: a _delayActivationTime of 300 and a NormalizedDistance of 0.5 give a delay of
        /// 150 ms. A delay below 25 ms launches at once. Movement during the delay is watched by
        /// OnFingerMoveWhileDelaying.
        /// </summary>
        private void DelayTouchClick(TouchPadStateChangedEventArgs e, Vector2 userGaze)
        {
            // Fetch launch timedeltas
            double normalizedDistance = NormalizedDistance(userGaze);
            int localizedActivationDelay = (int)(_delayActivationTime * normalizedDistance);

            // If the delay is small, don't bother delaying and just launch touch click.
            if (localizedActivationDelay < 25)
            {
                LaunchTouchClick((OneFingerHeldState)e.NewState);
            }
            else
            {
                // Delay
                OutputDebug($"Delaying touch click activation with {localizedActivationDelay}ms");
                _delayTouchClick.Trigger(() => { DelayLaunchTouchClick(e); }, localizedActivationDelay);
                _touchpadEvents.Moved += OnFingerMoveWhileDelaying;
            }
        }

        /// <summary>
        /// Runs when the delay timer fires and removes the movement watcher before launching.
        /// </summary>
        private void DelayLaunchTouchClick(TouchPadStateChangedEventArgs e)
        {
            _touchpadEvents.Moved -= OnFingerMoveWhileDelaying;
            LaunchTouchClick((OneFingerHeldState)e.NewState);
        }

        /// <summary>
        /// Grows the tracked screen bounds by 30 mm, converted to X pixels, on each axis; gaze
        /// beyond that area does not launch.
        /// </summary>
        private bool IsPointOutsideScreen(Vector2 userGaze)
        {
            var trackedScreen = _screenProvider.TrackedScreen();
            var rect = trackedScreen.DeviceBounds;

            var extraDistance = trackedScreen.XPixelsFromMillimeters(30);
            rect.Inflate(extraDistance, extraDistance);

            return !rect.Contains(userGaze);
        }

        /// <summary>
        /// Sets Loaded before AwakeTouchClick and StartTouchClick run. In Warp mode,
        /// StartTouchClick ends the click at once, which returns the state to Awaiting.
        /// </summary>
        private void LaunchTouchClick(OneFingerHeldState heldState)
        {
            OutputDebug("Launching touch click.");
            _statisticsRecorder.Record("touchclick.triggered");
            _currentSnappingState = InternalTouchSnappingState.Loaded;
            _oneFingerHeldState = heldState;
            AwakeTouchClick();
            StartTouchClick();
        }

        /// <summary>
        /// Picks the start point. The snapping assistant may move the gaze onto a target, and in
        /// Ajdustable mode it searches within CircleRadius. The point is clamped to the tracked
        /// screen, and the system mouse speed is divided by 10 for OnFingerMove, so a speed of 10
        /// gives a factor of 1.
        /// </summary>
        private void AwakeTouchClick()
        {
            //If there is a target that should be snapped to, then show touch click there instead
            var userGaze = _gazeManager.LastLightlyFiltered.ToScreenSpace(_screenProvider.TrackedScreen().DeviceBounds);

            var target = _clickMode == TouchClickMode.Ajdustable ? 
                _snappingAssistant.GetTargetPosition(userGaze, CircleRadius()) : 
                _snappingAssistant.GetTargetPosition(userGaze);

            if (userGaze != target)
            {
                OutputDebug("Found interactor.");
            }

            EventRecorder.KeyAllowOnceState.TryAdd("eyes.position", true);
            EventRecorder.KeyAllowOnceState.TryAdd("gaze.filtered.lightly", true);

            EventRecorder.Record("touchpad.synaptics.touchclick.awake", (int)target.X, (int)target.Y);

            _startPoint = ClampToTrackedScreen(target);
            _mouseSpeed = SystemParametersHelper.MouseSpeed / 10d;
        }

        /// <summary>
        /// Uses minus half of CircleRadius as the inset on both axes; TryClamp adjusts the local
        /// copy in place, and that copy is returned.
        /// </summary>
        private Vector2 ClampToTrackedScreen(Vector2 point)
        {
            var inset = (-CircleRadius()) / 2;
            new SingleBoundsClamper(_screenProvider.TrackedScreen().DeviceBounds.ToNewRectangle(), inset, inset).TryClamp(ref point);
            return point;
        }

        /// <summary>
        /// Ajdustable mode subscribes to the per-click events and shows the point. It then records
        /// the start time, seeds the edge delta with a zero vector so the lift check passes, arms
        /// the first cursor move after WarpDelay, and starts flick detection. Warp mode instead
        /// shows the start visual, moves the cursor after 130 ms, hides the visual 20 ms later, and
        /// ends at once.
        /// </summary>
        private void StartTouchClick()
        {
            switch (_clickMode)
            {
                case TouchClickMode.Ajdustable:
                    StartListenToOnMove();

                    _analogPoint = _startPoint;

                    _uiDispatcher.InvokeAsync(() => _touchClickViewModel.ShowAt(_analogPoint));
                    break;

                case TouchClickMode.Warp:
                    OutputDebug("Activate touch warp");

                    var endPosition = _cursorPositionManager.CurrentPosition;

                    _statisticsRecorder.Record("touchclick.activation.successful.warp", (int)_startPoint.X, (int)_startPoint.Y,
                        (int)(endPosition?.X ?? -1),
                        (int)(endPosition?.Y ?? -1));

                    _touchVisualization.ShowAt(_startPoint, TouchVisualizationType.StartOfEvent);
                    // Not awaited, so the move and the hide happen after EndTouchClick has
                    // returned.
                    Task.Delay(130).ContinueWith(_ => _cursorPositionManager.MoveTo(_startPoint))
                        .ContinueWith(__ => Task.Delay(20).ContinueWith(___ => _touchVisualization.Hide()));
                    EndTouchClick("Warped cursor", false);
                    return;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            _startTimestamp = _timestamper.GetTimestampMs();
            _latestDeltaCloseToEdge = new TimestampedVector2(Vector2.Zero, _startTimestamp);
            _delayWarpCursor.Trigger(() => _cursorPositionManager.MoveTo(_analogPoint), WarpDelay);
            _flickBehavior.StartFlickDetection();
        }

        /// <summary>
        /// A left click goes through _mouseClickWithDelayedRelease with _mouseUpDelayMs, and a
        /// right click is sent at _analogPoint. The offset from _startPoint is converted to
        /// millimetres only for the debug log.
        /// </summary>
        private void ActivateTouchClick(bool useRightClick = false)
        {
            // reveal mouse cursor again. 
            ConcealMouse = false;

            if (!useRightClick)
            {
                _mouseClickWithDelayedRelease.LeftClick(_mouseUpDelayMs);
                OutputDebug("Activate using left click");
            }
            else
            {
                _inputEmulationProvider.Mouse.RightClick(_analogPoint);
                OutputDebug("Activate using right click");
            }


            double distanceTravelledMillimeters;
            var screenInformation = _screenProvider.TrackedScreen();
            var distanceTravelled = _analogPoint - _startPoint;
            distanceTravelledMillimeters = screenInformation.XMillimeterFromPixels(distanceTravelled.Length());
            OutputDebug("Activations offset in mm: " + distanceTravelledMillimeters);

            EventRecorder.Record("touchpad.synaptics.touchclick.activate", (int)_analogPoint.X, (int)_analogPoint.Y);
        }

        /// <summary>
        /// Per-click subscriptions, paired with StopListenToOnMove; after subscribing, it takes the
        /// touchpad and hides the cursor. The Tapped handler is hooked only when a held state was
        /// captured.
        /// </summary>
        private void StartListenToOnMove()
        {
            _touchpadEvents.Moved += OnFingerMove;
            _touchpadEvents.AnyButtonPressed += OnTouchPadClicked;
            _gazeManager.LightlyFilteredData += OnGaze;
            _inputEngine.InputHistoryUpdated += OnInputHistoryUpdated;

            if (_oneFingerHeldState != null)
            {
                _oneFingerHeldState.Tapped += OnSecondFingerTapped;
            }

            AcquireTouchPad = true;

            ConcealMouse = true;
        }

        /// <summary>
        /// Removing a handler that was never added has no effect in C#, so EndTouchClick can call
        /// this whether or not a click was open.
        /// </summary>
        private void StopListenToOnMove()
        {
            _gazeManager.LightlyFilteredData -= OnGaze;
            _touchpadEvents.Moved -= OnFingerMove;
            _touchpadEvents.AnyButtonPressed -= OnTouchPadClicked;
            _inputEngine.InputHistoryUpdated -= OnInputHistoryUpdated;

            if (_oneFingerHeldState != null)
            {
                _oneFingerHeldState.Tapped -= OnSecondFingerTapped;
            }

            AcquireTouchPad = false;

            ConcealMouse = false;
        }

        /// <summary>
        /// Hands the held button to the drag state manager. A PristineState in
        /// OnTouchPadStateChanged later stops it with a left button up.
        /// </summary>
        private void EnterDraggingState()
        {
            _currentSnappingState = InternalTouchSnappingState.Dragging;

            _touchDragStateManager.StartDragging(this);

            _uiDispatcher.InvokeAsync(_touchClickViewModel.CancelHide);
        }

        /// <summary>
        /// Uses the larger of the two radii: an analog radius of 20 px gives 70 px, and 45 mm in X
        /// pixels wins whenever it is larger.
        /// </summary>
        private bool IsPointOutsideDeadzone(Vector2 point)
        {
            return (_analogPoint - point).Length() > MathHelper.Max((AnalogModeMaxRadius() * 3.5), _screenProvider.TrackedScreen().XPixelsFromMillimeters(45));
        }

        /// <summary>
        /// Unhooks Tapped so later taps are ignored, then schedules the right click after
        /// RightClickDelay (100 ms). While it is pending, moves, button presses and state releases
        /// are ignored. It ends with wasActivated true and usePrimary false.
        /// </summary>
        private void SecondFingerTapped()
        {
            _oneFingerHeldState.Tapped -= OnSecondFingerTapped;

            if (_delayRightClick.IsRunning)
            {
                return;
            }

            _delayRightClick.Trigger(() =>
               {
                   ActivateTouchClick(true);

                   EndTouchClick("Second finger tapped!", true, false);
               }, RightClickDelay);
        }

        /// <summary>
        /// Converts the millimetre radii to X pixels of the tracked screen. Ajdustable mode
        /// requires both the availability check and WarpInstantly to be off.
        /// </summary>
        private void ReadSettings()
        {
            _analogRadius = _screenProvider.TrackedScreen().XPixelsFromMillimeters(_userSettings.Touchpad.TouchClick.AnalogAdjustRadiusInMm);
            _outerGazeRadius = _screenProvider.TrackedScreen().XPixelsFromMillimeters(_userSettings.Touchpad.TouchClick.DeadzoneRadiusInMm);
            _innerGazeRadius = _screenProvider.TrackedScreen().XPixelsFromMillimeters(_userSettings.Touchpad.TouchClick.InnerDeadzoneClampRadius);
            _delayActivationTime = _userSettings.Touchpad.TouchClick.DelayAcivationTime;
            _touchClickSensitivity = _userSettings.Touchpad.TouchClick.Sensitivity;
            var canRun = _canRunInAdjustableMode();
            _clickMode = canRun && !_userSettings.Touchpad.WarpInstantly.Value ? TouchClickMode.Ajdustable : TouchClickMode.Warp;
            _mouseUpDelayMs = _userSettings.Touchpad.TouchClick.MouseUpDelay;
        }

        /// <summary>
        /// Exit path for every case, including ones where no click was open. The order is:
        /// unsubscribe, stop the timers, end flick detection, clear the start finger, queue the
        /// visual, then return to Awaiting. usePrimary is passed to the activation visual, and the
        /// right click passes false.
        /// </summary>
        private void EndTouchClick(string endMessage, bool wasActivated, bool usePrimary = true)
        {
            OutputDebug(endMessage + " Was activated: " + wasActivated);

            StopListenToOnMove();

            ResetTimers();

            _flickBehavior.EndFlickDetection();

            _startFingerPosition = null;

            if (wasActivated)
            {
                _uiDispatcher.InvokeAsync(() =>
                {
                    if (_touchClickViewModel == null)
                    {
                        return;
                    }

                    _touchClickViewModel.ActivateVisualization(usePrimary);
                });
            }
            else
            {
                _uiDispatcher.InvokeAsync(() =>
                {
                    if (_touchClickViewModel == null)
                    {
                        return;
                    }

                    _touchClickViewModel.CancelHide();
                });
            }

            _currentSnappingState = InternalTouchSnappingState.Awaiting;
        }

        /// <summary>
        /// The movement watcher of _delayTouchClick is removed only when a delayed launch was
        /// actually stopped.
        /// </summary>
        private void ResetTimers()
        {
            _delayedGazeLeave.Reset();
            _delayWarpCursor.Reset();
            _delayRightClick.Reset();
            if (_delayTouchClick.TryStop())
            {
                _touchpadEvents.Moved -= OnFingerMoveWhileDelaying;
            }
        }

        /// <summary>
        /// 10 mm in X pixels of the tracked screen. It sets the snapping search radius and the
        /// clamp inset.
        /// </summary>
        private double CircleRadius()
        {
            return _screenProvider.TrackedScreen().XPixelsFromMillimeters(10);
        }

        private double AnalogModeMaxRadius()
        {
            return _analogRadius;
        }

        /// <summary>
        /// Linear in the physical width in millimetres, then rounded: a width of 527 gives about
        /// 11.93, which becomes 12.
        /// </summary>
        private int CalculateTouchClickSize(double physicalWidth)
        {
            return (int)Math.Round(0.017699115 * physicalWidth + 2.6017699128);
        }

        private bool IsGazeInsideDelayZone(Vector2 gaze)
        {
            // While the cursor is hidden, no delay applies and the click launches straight away.
            if (_cursorConcealManager.IsHidden)
            {
                return false;
            }

            return IsGazeInsideDeadZone(gaze);
        }

        /// <summary>
        /// Returns false when the cursor position is unknown; otherwise it returns true when the
        /// gaze is within _outerGazeRadius pixels of the cursor.
        /// </summary>
        private bool IsGazeInsideDeadZone(Vector2 gaze)
        {
            var position = _cursorPositionManager.CurrentPosition;
            if (!position.HasValue)
            {
                return false;
            }

            return Vector2.Distance(position.Value, gaze) < _outerGazeRadius;
        }

        /// <summary>
        /// Returns 1, the full delay, when the cursor position is unknown or the gaze is within the
        /// inner radius, and falls to 0 at the outer radius.
        /// </summary>
        private double NormalizedDistance(Vector2 gaze)
        {
            var position = _cursorPositionManager.CurrentPosition;
            if (!position.HasValue)
            {
                return 1;
            }

            var distance = Vector2.Distance(position.Value, gaze);
            if (distance < _innerGazeRadius)
            {
                return 1;
            }

            // Distance beyond the inner radius is scaled over the outer minus the inner
            // radius; e.g. outer 200, inner 50, distance 100 gives 1 - 50/150 ≈ 0.67.
            return MathHelper.Clamp(1 - (distance - _innerGazeRadius) / (_outerGazeRadius - _innerGazeRadius), 0, 1);
        }

        private void LogTouchClickCanceled()
        {
            // Measured from _startTimestamp, so it reflects the last StartTouchClick.
            var openTimeMs = _timestamper.GetTimestampMs() - _startTimestamp;
            OutputDebug("Touch click canceled open time in ms: " + openTimeMs);
        }

        private Vector2 GetNormalizedPointOnTrackedScreen(Vector2 pointOnScreen)
        {
            var deviceBounds = _screenProvider.TrackedScreen().DeviceBounds;
            return new Vector2(
                pointOnScreen.X / deviceBounds.X,
                pointOnScreen.Y / deviceBounds.Y);
        }

        private void OutputDebug(string info)
        {
            this.LogDebug("[Touch Click] " + info);
        }
    }
}
