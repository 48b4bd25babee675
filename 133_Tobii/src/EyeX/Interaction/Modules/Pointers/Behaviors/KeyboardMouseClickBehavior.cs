/*
 * Turns a keyboard shortcut into gaze-driven mouse clicks. While running, it reads each
 * input-engine history update and keeps only the shortcut's press trigger acquired. Pressing the
 * shortcut engages a PointerFollowGazeBehavior, and releasing it ends the engagement with a left
 * click. Escape cancels, the 1 key right-clicks, and any real mouse move cancels. While engaged,
 * extra triggers are acquired for those keys and the arrows, which nudge the gaze pointer in 10 px
 * steps repeated by timers. Engage and Reset must stay paired so that keys, timers and the
 * mouse-move subscription are released together.
 */
using System.Linq.Expressions;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Acquisition;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Framework;
using Point = System.Windows.Point;

namespace Tobii.EyeX.Interaction.Modules.Pointers.Behaviors
{
    public class KeyboardMouseClickBehavior : RunnableBase, IAcquireInput
    {
        /// <summary>
        /// Pixel step for one arrow nudge. Left and up use the literal -10, so changing this
        /// changes only right and down.
        /// </summary>
        private const int ArrowKeyOffset = 10;

        private readonly IInputEngine _inputEngine;
        private readonly ITimestamper _timestamper;
        /// <summary>
        /// Created and owned here. Its IsRunning is the engaged state that OnInputHistoryUpdated
        /// branches on.
        /// </summary>
        private readonly PointerFollowGazeBehavior _pointerFollowGazeBehavior;

        private readonly IMouse _mouse;
        private readonly IMouseManager _mouseManager;
        private readonly InputAcquisitionProfile _inputAcquisitionProfile;

        /// <summary>
        /// Rebuilt by InitTriggers whenever the shortcut setting changes, so not readonly. Only
        /// _startTrigger is ever acquired with the profile; _finishTrigger is only polled.
        /// </summary>
        private KeyInputTriggerBase _startTrigger;
        private KeyInputTriggerBase _finishTrigger;
        private readonly KeyInputTriggerBase _cancelTrigger;

        private readonly KeyInputTriggerBase _rightClickTrigger;

        /// <summary>
        /// Press triggers start a nudge and its repeater; the matching release triggers below stop
        /// it. Only the press triggers are acquired while engaged.
        /// </summary>
        private readonly VirtualKeyTrigger _leftTrigger;
        private readonly VirtualKeyTrigger _upTrigger;
        private readonly VirtualKeyTrigger _rightTrigger;
        private readonly VirtualKeyTrigger _downTrigger;

        private readonly VirtualKeyTrigger _endLeftTrigger;
        private readonly VirtualKeyTrigger _endUpTrigger;
        private readonly VirtualKeyTrigger _endRightTrigger;
        private readonly VirtualKeyTrigger _endDownTrigger;

        /// <summary>
        /// Serves both as the double-click window and as the line between a tap and a hold.
        /// _lastStarted is stamped in Engage and _lastFinished in Disengage; null means no such
        /// event since the last Reset.
        /// </summary>
        private const int DoubleClickThresholdMs = 400;
        private double? _lastStarted;
        private double? _lastFinished;

        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread every 200 ms until stopped,
        /// since AutoReset defaults to true. A held arrow therefore keeps nudging the offset.
        /// </summary>
        private readonly Timer _leftRepeater = new Timer(200);
        private readonly Timer _upRepeater = new Timer(200);
        private readonly Timer _rightRepeater = new Timer(200);
        private readonly Timer _downRepeater = new Timer(200);

        public KeyboardMouseClickBehavior(
            InputAcquisitionProfile inputAcquisitionProfile,
            IInputEngine inputEngine,
            IUserSettings userSettings,
            IGazeManager gazeManager,
            ITimestamper timestamper,
            IMouse mouse,
            IMouseManager mouseManager,
            Dispatcher dispatcher,
            IEyePositionProvider eyePositionManager,
            IFixationProvider fixationProvider,
            IEyeTrackingScreenProvider screenProvider)
        {
            _inputEngine = inputEngine;
            _timestamper = timestamper;
            _mouse = mouse;
            _mouseManager = mouseManager;
            _inputAcquisitionProfile = inputAcquisitionProfile;
            _pointerFollowGazeBehavior = new PointerFollowGazeBehavior(gazeManager, userSettings, mouseManager, dispatcher, eyePositionManager, fixationProvider, screenProvider);

            InitTriggers(userSettings.KeyboardMouseClick.Shortcut);
            // The old start key is unacquired before InitTriggers replaces the field, since
            // afterwards nothing refers to it. The new key is acquired only if the behavior is
            // running.
            userSettings.RegisterForChangeOf<string>(x => x.KeyboardMouseClick.Shortcut, () =>
            {
                UnacquireTriggers();
                InitTriggers(userSettings.KeyboardMouseClick.Shortcut);
                if (IsRunning) AcquireTriggers();
            });
          
            // Escape and 1 act on release, while each arrow has separate press and release
            // triggers.
            _cancelTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_ESCAPE), ButtonState.Released);
            _rightClickTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_1), ButtonState.Released);

            _leftTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_LEFT), ButtonState.Pressed);
            _upTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_UP), ButtonState.Pressed);
            _rightTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_RIGHT), ButtonState.Pressed);
            _downTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_DOWN), ButtonState.Pressed);

            _endLeftTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_LEFT), ButtonState.Released);
            _endUpTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_UP), ButtonState.Released);
            _endRightTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_RIGHT), ButtonState.Released);
            _endDownTrigger = new VirtualKeyTrigger(new CompositeVirtualKey(VirtualKey.VK_DOWN), ButtonState.Released);
            _leftRepeater.Elapsed += OnLeftRepeaterElapsed;
            _upRepeater.Elapsed += OnUpRepeaterElapsed;
            _rightRepeater.Elapsed += OnRightRepeaterElapsed;
            _downRepeater.Elapsed += OnDownRepeaterElapsed;
        }

        private void OnLeftRepeaterElapsed(object sender, ElapsedEventArgs e)
        {
            _pointerFollowGazeBehavior.AdjustOffset(-10, 0);
        }

        private void OnUpRepeaterElapsed(object sender, ElapsedEventArgs e)
        {
            _pointerFollowGazeBehavior.AdjustOffset(0, -10);
        }

        private void OnRightRepeaterElapsed(object sender, ElapsedEventArgs e)
        {
            _pointerFollowGazeBehavior.AdjustOffset(ArrowKeyOffset, 0);
        }

        private void OnDownRepeaterElapsed(object sender, ElapsedEventArgs e)
        {
            _pointerFollowGazeBehavior.AdjustOffset(0, ArrowKeyOffset);
        }

        /// <summary>
        /// Subscribes and then acquires the start key; OnHalt undoes both.
        /// </summary>
        protected override void OnRun()
        {
            _inputEngine.InputHistoryUpdated += OnInputHistoryUpdated;
            AcquireTriggers();
        }

        protected override void OnHalt()
        {
            // End any engagement, then reverse OnRun: release the key, then stop listening.
            if (_pointerFollowGazeBehavior.IsRunning) Reset();
            UnacquireTriggers();
            _inputEngine.InputHistoryUpdated -= OnInputHistoryUpdated;
        }

        /// <summary>
        /// Hands the input engine the profile that every trigger here is acquired into and released
        /// from.
        /// </summary>
        public IInputAcquisitionProfile GetAcquisitionProfile()
        {
          return _inputAcquisitionProfile;
        }

        /// <summary>
        /// Both triggers come from the same parsed shortcut and differ only in the button state
        /// they fire on.
        /// </summary>
        private void InitTriggers(string shortcutString)
        {
            ShortcutData shortcut = new ShortcutData(shortcutString);
            _startTrigger = shortcut.CreateTrigger(ButtonState.Pressed);
            _finishTrigger = shortcut.CreateTrigger(ButtonState.Released);
        }

        /// <summary>
        /// The checks form one else-if chain, so at most one action happens per update. Triggers
        /// after the first one that fires are not updated on this call. Cancel is checked first, so
        /// Escape takes precedence over every other key.
        /// </summary>
        private void OnInputHistoryUpdated(object sender, InputHistoryEventArgs e)
        {
            if (_cancelTrigger.Update(e.History))
            {
                // A held left button, for example one pressed by the shortcut during this
                // engagement, is released before resetting, so a cancel leaves no button stuck
                // down.
                if (_pointerFollowGazeBehavior.IsRunning && _mouseManager.MouseState.IsLeftButtonHeld())
                {
                    InputHelper.MouseButtonAction(MouseButton.Left, InputHelper.MouseAction.Up);
                }
                Reset();
                StatisticRecorder.Record("mouse.gaze.canceled");
                return;
            }

            if (_startTrigger.Update(e.History))
            {
                // A second press while still engaged presses the left button. This happens after a
                // short tap kept the engagement alive, and the following release lets go of the
                // button.
                if (_pointerFollowGazeBehavior.IsRunning)
                {
                    InputHelper.MouseButtonAction(MouseButton.Left, InputHelper.MouseAction.Down);
                }
                else
                {
                    // When not engaged, a press soon after a disengaging release adds one click,
                    // making a double click with the click Disengage sent. For example, a release
                    // at 5000 ms and a press at 5250 ms give 250 < 400, so it clicks. A null value
                    // compares false, so the press engages instead.
                    var sinceLastFinished = TimeSince(_lastFinished);
                    if (sinceLastFinished < DoubleClickThresholdMs && sinceLastFinished.HasValue)
                    {
                        InputHelper.MouseButtonAction(MouseButton.Left, InputHelper.MouseAction.Click);
                        StatisticRecorder.Record("mouse.gaze.doubleclicked");
                    }
                    else
                    {
                        Engage();
                    }
                }
            }
            else if (_finishTrigger.Update(e.History))
            {
                if (_pointerFollowGazeBehavior.IsRunning)
                {
                    // A release under 400 ms after Engage counts as a tap and keeps the pointer
                    // following gaze. For example, engaging at 1000 and releasing at 1350 gives
                    // 350, so nothing happens. A longer hold disengages and clicks where the
                    // pointer is.
                    var sinceLastStarted = TimeSince(_lastStarted);
                    if (sinceLastStarted > DoubleClickThresholdMs && sinceLastStarted.HasValue)
                    {
                        Disengage();

                        //if left button is held down, simulate up event instead of a click event
                        var clickType = _mouseManager.MouseState.IsLeftButtonHeld() ? InputHelper.MouseAction.Up : InputHelper.MouseAction.Click;
                        InputHelper.MouseButtonAction(MouseButton.Left, clickType);
                    }
                }
            }
            else if (_pointerFollowGazeBehavior.IsRunning)
            {
                // These keys are acquired only during an engagement and are polled only then.
                if (_rightClickTrigger.Update(e.History))
                {
                    // Disengage runs first, halting gaze following and releasing the engaged keys,
                    // and then the right click is sent.
                    Disengage();
                    InputHelper.MouseButtonAction(MouseButton.Right, InputHelper.MouseAction.Click);
                }
                else if (_leftTrigger.Update(e.History))
                {
                    // One step is taken immediately on press. The repeater then adds a step every
                    // 200 ms until the release trigger or Reset stops it.
                    _pointerFollowGazeBehavior.AdjustOffset(-10, 0);
                    _leftRepeater.Start();
                }
                else if (_endLeftTrigger.Update(e.History))
                {
                    _leftRepeater.Stop();
                }
                else if (_upTrigger.Update(e.History))
                {
                    _pointerFollowGazeBehavior.AdjustOffset(0, -10);
                    _upRepeater.Start();
                }
                else if (_endUpTrigger.Update(e.History))
                {
                    _upRepeater.Stop();
                }
                else if (_rightTrigger.Update(e.History))
                {
                    _pointerFollowGazeBehavior.AdjustOffset(ArrowKeyOffset, 0);
                    _rightRepeater.Start();
                }
                else if (_endRightTrigger.Update(e.History))
                {
                    _rightRepeater.Stop();
                }
                else if (_downTrigger.Update(e.History))
                {
                    _pointerFollowGazeBehavior.AdjustOffset(0, ArrowKeyOffset);
                    _downRepeater.Start();
                }
                else if (_endDownTrigger.Update(e.History))
                {
                    _downRepeater.Stop();
                }
            }
        }

        /// <summary>
        /// Returns the milliseconds from the stored timestamp to now, or null when nothing is
        /// stored.
        /// </summary>
        private double? TimeSince(double? time)
        {
            var now = _timestamper.GetTimestampMs();
            return time.HasValue ? now - time.Value : null;
        }

        /// <summary>
        /// Undoes Engage. It also clears both timestamps, so no double-click window is open after a
        /// cancel or a mouse-move cancel.
        /// </summary>
        private void Reset()
        {
            _inputAcquisitionProfile.UnacquireKeyFrom(_cancelTrigger);
            _inputAcquisitionProfile.UnacquireKeyFrom(_rightClickTrigger);
            _inputAcquisitionProfile.UnacquireKeyFrom(_leftTrigger);
            _inputAcquisitionProfile.UnacquireKeyFrom(_upTrigger);
            _inputAcquisitionProfile.UnacquireKeyFrom(_rightTrigger);
            _inputAcquisitionProfile.UnacquireKeyFrom(_downTrigger);

            // Running repeaters are stopped here, since their release triggers are only polled
            // while engaged.
            _leftRepeater.Stop();
            _upRepeater.Stop();
            _rightRepeater.Stop();
            _downRepeater.Stop();
            _pointerFollowGazeBehavior.Halt();
            _lastFinished = null;
            _lastStarted = null;
            _mouse.MouseMove -= OnMouseMove;
        }

        /// <summary>
        /// Clearing _lastFinished and stamping _lastStarted starts the tap-versus-hold timing that
        /// the release checks.
        /// </summary>
        private void Engage()
        {
            _pointerFollowGazeBehavior.Run();
            _lastFinished = null;
            _lastStarted = _timestamper.GetTimestampMs();
            _mouse.MouseMove += OnMouseMove;

            // The start key is already acquired while running. These keys are held only for the
            // engagement and released again in Reset.
            _inputAcquisitionProfile.AcquireKeyFrom(_cancelTrigger);
            _inputAcquisitionProfile.AcquireKeyFrom(_rightClickTrigger);
            _inputAcquisitionProfile.AcquireKeyFrom(_leftTrigger);
            _inputAcquisitionProfile.AcquireKeyFrom(_upTrigger);
            _inputAcquisitionProfile.AcquireKeyFrom(_rightTrigger);
            _inputAcquisitionProfile.AcquireKeyFrom(_downTrigger);

            StatisticRecorder.Record("mouse.gaze.engaged");
        }

        private void Disengage()
        {
            // Reset clears _lastFinished, so the stamp must come after it. The stamp opens the
            // double-click window checked on the next press.
            Reset();
            _lastFinished = _timestamper.GetTimestampMs();

            StatisticRecorder.Record("mouse.gaze.disengaged");
        }

        private void OnMouseMove(object sender, MouseMoveEventArgs e)
        {
            // Deltas over 1 px in either direction cancel. The
            // handler unsubscribes before Reset, which also unsubscribes.
            if (e.Data.DeltaPx.X > 1 || e.Data.DeltaPx.X < -1 || e.Data.DeltaPx.Y > 1 || e.Data.DeltaPx.Y < -1)
            {
                _mouse.MouseMove -= OnMouseMove;
                Reset();
            }
        }

        /// <summary>
        /// Does nothing while _startTrigger is null; UnacquireTriggers applies the same guard.
        /// </summary>
        private void AcquireTriggers()
        {
            if (_startTrigger != null)
            {
                _inputAcquisitionProfile.AcquireKeyFrom(_startTrigger);
            }
        }

        private void UnacquireTriggers()
        {
            if (_startTrigger != null)
            {
                _inputAcquisitionProfile.UnacquireKeyFrom(_startTrigger);
            }
        }
    }
}
