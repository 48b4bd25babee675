/*
 * Drives gaze-targeted scrolling from two-finger touchpad movement. Init must supply the validator
 * before the behavior runs. Running picks the window under the injection point, sets up a pan
 * runner, starts the velocity generator and subscribes to touchpad moves, which feed both the
 * direction locker and the generator. Velocity updates arrive from the generator's thread and go
 * to the pan runner, locked to one axis unless the target is the maps process, which scrolls
 * radially. A gesture that begins soon after the previous one ends keeps scrolling the old window,
 * and a Stop directive stops the pan runner.
 */
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;
using Microsoft.Win32;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Input.Generic;
using Tobii.EyeX.Interaction.Core.Input.Runners;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Mathematics;
using IUserSettings = Tobii.EyeX.Interaction.Settings.Configuration.IUserSettings;
using static Tobii.EyeX.Interaction.Settings.Framework.SettingsRootExtensions;

namespace Tobii.EyeX.Interaction.Modules.TouchPad.Behaviors
{
    public class TouchpadGazeScrollBehavior
        : RunnableBase
        , ITouchpadGazeScrollBehavior
    {
        /// <summary>
        /// Process name that Init compares against to choose radial scrolling.
        /// </summary>
        private const string MapsProcessName = "MAPS.WINDOWS";

        private readonly ITouchpadEvents _touchpadEvents;
        private readonly IGenericPanRunnerFactory _factory;
        private readonly IWindowLocator _windowLocator;
        private ITwoFingerBehaviorValidator _behaviorValidator;

        private readonly User32Facade _user32;
        private readonly ScrollVelocityGenerator _velocityGenerator;
        private readonly ScrollDirectionLocker _directionLocker;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly ITouchpadService _touchpadService;

        private IPanRunner _panRunner;
        private Rectangle _windowRect;
        private IntPtr _childWindowFromPoint;
        /// <summary>
        /// Set in Init; OnVelocityUpdated uses it to decide whether the direction locker is
        /// applied.
        /// </summary>
        private ScrollType _appSpecificScrollType;

        /// <summary>
        /// A gesture that starts within this time of the previous gesture's end keeps the old
        /// target window. The value is read from settings in milliseconds and refreshed on change.
        /// </summary>
        private TimeSpan _clutchingThreshold;
        /// <summary>
        /// Together with _thisGestureStart, gives the gap between gestures that
        /// TryUpdateScrollRegion checks.
        /// </summary>
        private DateTime _previousGestureEnd;
        private DateTime _thisGestureStart;

        /// <summary>
        /// Last injection point; the previous value is kept only to log the jump when clutching.
        /// </summary>
        private Win32Point _currentInjectionPoint;

        public TouchpadGazeScrollBehavior(
                ITouchpadEvents touchpadEvents,
                IMovementAggregator movementAggregator,
                User32Facade user32,
                IGenericPanRunnerFactory factory,
                IWindowLocator windowLocator,
                IUserSettings settings,
                IStatisticsRecorder statisticsRecorder,
                ITouchpadService touchpadService)
        {
            _touchpadEvents = touchpadEvents;
            _user32 = user32;
            _factory = factory;
            _windowLocator = windowLocator;
            _statisticsRecorder = statisticsRecorder;
            _touchpadService = touchpadService;
            _directionLocker = new ScrollDirectionLocker(movementAggregator);

            _velocityGenerator = new ScrollVelocityGenerator(settings);
            // The handler is called on the generator's background thread, not on the thread that
            // runs this behavior.
            _velocityGenerator.VelocityUpdate += OnVelocityUpdated;

            SetupClutchingSettings(settings);
        }

        protected override string FeatureName => "Touchpad gaze scroll";

        protected override Task OnRun()
        {
            InitializeTouchDragScrolling();
            return Task.CompletedTask;
        }

        protected override Task OnHalt()
        {
            FinalizeTouchDragScrolling();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Must be called before the behavior runs, because InitializeTouchDragScrolling reads the
        /// validator's injection point and gaze flag.
        /// </summary>
        public void Init(ITwoFingerBehaviorValidator behaviorValidator)
        {
            _behaviorValidator = behaviorValidator;
            _windowRect = behaviorValidator.WindowBounds;
            var maps = behaviorValidator.WindowProcessName == MapsProcessName;
            _appSpecificScrollType = maps ? ScrollType.Radial : ScrollType.VerticalHorizontal;
        }

        private void SetupClutchingSettings(IUserSettings settings)
        {
            Action onClutchingThresholdUpdated = () => _clutchingThreshold = TimeSpan.FromMilliseconds(settings.Touchpad.GazeScroll.ClutchingThresholdMs);
            settings.RegisterForChangeOf(x => x.Touchpad.GazeScroll.ClutchingThresholdMs, onClutchingThresholdUpdated);
            onClutchingThresholdUpdated();
        }

        /// <summary>
        /// Clearing ExpectFeed lets the generator's loop finish by itself once the velocity decays,
        /// so scrolling coasts after the fingers lift. The end time feeds the clutching check of
        /// the next gesture.
        /// </summary>
        private void FinalizeTouchDragScrolling()
        {
            _touchpadEvents.Moved -= TouchpadOnMoved;
            _velocityGenerator.ExpectFeed = false;
            _previousGestureEnd = DateTime.UtcNow;
            _statisticsRecorder.Record("touch.scrollatgaze");
        }

        private void InitializeTouchDragScrolling()
        {
            // Each gesture chooses its locked axis afresh.
            _directionLocker.Reset();
            _thisGestureStart = DateTime.UtcNow;

            // A new pan runner and generator run are set up only when the target window changed or
            // the generator has already stopped. Otherwise this gesture keeps feeding the running
            // generator, which may still be coasting.
            if (TryUpdateScrollRegion() || _velocityGenerator.CurrentStatus == ScrollVelocityGenerator.ScrollDirective.Stop)
            {
                // On failure the method returns before subscribing to moves, so this gesture
                // scrolls nothing.
                if (!InitializePanRunner(_behaviorValidator.InjectionPointIsGaze))
                {
                    return;
                }

                // Reads MouseWheelRouting from the current user's desktop settings; a missing
                // value counts as 0, and 0 brings the target window to the foreground.
                var foregroundSetting = Convert.ToInt32(Registry.GetValue(Registry.CurrentUser.Name + "\\Control Panel\\Desktop", "MouseWheelRouting", 0));
                if (foregroundSetting == 0) 
                    _user32.SetForegroundWindow(_childWindowFromPoint);

                // Start joins any previous loop before launching a new one.
                _velocityGenerator.Start();
            }

            // An empty window rectangle skips subscribing to moves, so nothing feeds the generator
            // during this gesture.
            if (_windowRect.IsEmpty)
            {
                this.LogDebug("Returned from gaze scroll because _windowRect is empty!");
                return;
            }

            WriteToLog(
                $"Initialize new scroll region - X:{(int)_windowRect.Left} Y:{(int)_windowRect.Top} Width:{(int)_windowRect.Width} Height:{(int)_windowRect.Height}");

            _velocityGenerator.ExpectFeed = true;
            _touchpadEvents.Moved += TouchpadOnMoved;
        }

        /// <summary>
        /// Returns true only when the window under the injection point differs from the current
        /// target and the gesture is not clutching. In that case the generator is stopped and the
        /// new window becomes the target. On the first gesture _previousGestureEnd is
        /// DateTime.MinValue, so the gap exceeds any threshold. With a 300 ms threshold, a gesture
        /// that starts 150 ms after the last one over a different window returns false and keeps
        /// the old window.
        /// </summary>
        private bool TryUpdateScrollRegion()
        {
            var prev = _currentInjectionPoint;
            _currentInjectionPoint = _behaviorValidator.InjectionPoint;
            var windowFromPoint = _user32.WindowFromPoint(_currentInjectionPoint);

            if (windowFromPoint != _childWindowFromPoint)
            {
                var gestureStartInterval = _thisGestureStart - _previousGestureEnd;
                if (gestureStartInterval < _clutchingThreshold)
                {
                    var prevScreen = new Vector2(prev.X, prev.Y);
                    var curScreen = new Vector2(_currentInjectionPoint.X, _currentInjectionPoint.Y);
                    var delta = curScreen - prevScreen;
                    this.LogDebug($"Clutching: time {gestureStartInterval.TotalMilliseconds}, point delta length {delta.Length():0.0}, " +
                                  $"old window 0x{_childWindowFromPoint.ToInt64():X}, new window 0x{windowFromPoint.ToInt64():X}");
                    return false;
                }

                // The old window's coasting ends here, before the target changes; Start later
                // launches a fresh loop.
                _velocityGenerator.Stop();

                _childWindowFromPoint = windowFromPoint;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Any previous runner is stopped first; a null from the factory is logged and reported as
        /// false.
        /// </summary>
        private bool InitializePanRunner(bool isBehaviorAvailableAtGaze)
        {
            StopPanRunner();

            this.LogDebug($"InitializePanRunner, at gaze: {isBehaviorAvailableAtGaze}");

            int processId;
            var windowHandle = _windowLocator.GetProcessWindowFromPoint(new Vector2(_behaviorValidator.InjectionPoint), out processId);

            _panRunner = _factory.Create(new Vector2(_behaviorValidator.InjectionPoint), _windowRect, windowHandle, isBehaviorAvailableAtGaze, false);

            if (_panRunner == null)
            {
                this.LogInfo($"Panrunner factory returned null: " +
                             $"pos: {_behaviorValidator.InjectionPoint.X}x{_behaviorValidator.InjectionPoint.Y}, " +
                             $"window: {_windowRect} ({windowHandle.ToHexString()})");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only the first finger is used: the locker gets its delta and timestamp, and the
        /// generator gets its delta with the device aspect ratio, which scales the horizontal
        /// velocity.
        /// </summary>
        private void TouchpadOnMoved(object sender, TouchpadMoveEventArgs e)
        {
            var firstFinger = e.FirstFinger;

            _directionLocker.Update(firstFinger.Delta, firstFinger.Timestamp);

            _velocityGenerator.Feed(
                firstFinger.Delta
                , e.DeviceAspectRatio);
        }

        /// <summary>
        /// Runs on the generator's thread. Start and Continue directives both go through the
        /// scroll-type switch; Stop sends one zero pan and then stops the runner.
        /// </summary>
        private void OnVelocityUpdated(object sender, Tuple<ScrollVelocityGenerator.ScrollDirective, Vector2> velocityData)
        {
            if (velocityData.Item1 == ScrollVelocityGenerator.ScrollDirective.Stop)
            {

                var velocity = new Vector2(0, 0);
                Scroll(velocity);
                StopPanRunner();
                return;
            }

            switch (_appSpecificScrollType)
            {
                case ScrollType.VerticalHorizontal:
                    // The axis is locked before the validity check, and nothing is sent until the
                    // locker has chosen an axis, so the first frames of a gesture may not scroll.
                    var velocity = _directionLocker.LockDirection(velocityData.Item2);
                    if (_directionLocker.HasValidDirection)
                    {
                        Scroll(velocity);
                    }
                    break;

                case ScrollType.Radial:
                    Scroll(velocityData.Item2);
                    break;
            }
        }

        /// <summary>
        /// Normally Y is negated; when the device reports a reversed scroll direction, X is negated
        /// instead. For example, (10,20) pans as (10,-20) normally or as (-10,20) when reversed.
        /// </summary>
        private void Scroll(Vector2 velocity)
        {
            if (_touchpadService.Device.IsScrollDirectionReversed)
                _panRunner.Pan(new Vector2(-velocity.X, velocity.Y), _windowRect, _childWindowFromPoint);

            else
                _panRunner.Pan(new Vector2(velocity.X, -velocity.Y), _windowRect, _childWindowFromPoint);
        }

        /// <summary>
        /// Does nothing when no runner has been created yet.
        /// </summary>
        private void StopPanRunner() => _panRunner?.Stop();

        private void WriteToLog(string message) => this.LogDebug("Touchpad Gaze Scroll: " + message);
    }
}
