using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Briteza.Overlays.Core.Logging;
using Briteza.Overlays.Core.Models.Overlays;
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands;
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Keyboard;
using Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Mouse;
using Briteza.Overlays.Core.Models.Overlays.Regions.Triggers;
using Briteza.Overlays.Core.Models.Types;
using Briteza.Overlays.Core.Utils;
using Briteza.Overlays.Core.Utils.Extensions;
using Briteza.Overlays.Player.Models.IO;
using Briteza.Overlays.Player.Models.Screen;
using Briteza.Overlays.Player.Models.Scroll;
using Action = System.Action;

namespace Briteza.Overlays.Player.Models
{
    /// <summary>
    /// Used to create actions for the overlays. The actions are used to trigger a specific event when a region is activated.
    /// </summary>
    internal class OverlaysActionFactory : DisposableBase
    {
        /// <summary>
        /// Identifies this class in trace log entries.
        /// </summary>
        private const string ClassId = nameof(OverlaysActionFactory);

        /// <summary>
        /// Defines the time in milliseconds to wait before executing the next action. This is used with hold commands for continuous execution.
        /// </summary>
        private const int HoldWaitInMs = 75;
        
        /// <summary>
        /// Defines the amount of scroll to be done if the scroll command is trigger
        /// </summary>
        private const int DefaultScrollAmount = 100;

        private readonly ILog _log;
        private readonly IOverlaysMouse _mouse;
        private readonly IOverlaysKeyboard _keyboard;
        private readonly IOverlaysScreenProvider _screenProvider;
        private readonly IOverlaysGazeProvider _gazeProvider;

        private readonly IContinuousScroll _continuousScroll;

        /// <summary>
        /// Keys held by Hold commands. This is a list, so a key held by two regions appears twice,
        /// and a release removes only one copy. The background loop presses every key in it again
        /// on each pass.
        /// </summary>
        private readonly List<Key> _pressedKeys = [];
        /// <summary>
        /// Only gaze-origin hold buttons are added here. While it holds anything, the background
        /// loop moves the cursor to the gaze point on each pass.
        /// </summary>
        private readonly HashSet<MouseButton> _pressedMouse = [];
        /// <summary>
        /// Screen-position hold buttons, other than scroll buttons, that are currently pressed.
        /// </summary>
        private readonly HashSet<MouseButton> _heldScreenButtons = [];

        /// <summary>
        /// Runs BackgroundWorkerPress from construction until Dispose cancels it.
        /// </summary>
        private readonly BackgroundWorker _overlaysWorker = new();

        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="logger">Logger instance.</param>
        /// <param name="overlaysMouse">Overlays mouse.</param>
        /// <param name="overlaysKeyboard">Overlays keyboard.</param>
        /// <param name="screenProvider">The screen provider.</param>
        /// <param name="gazeProvider">The gaze provider.</param>
        public OverlaysActionFactory(ILog logger, IOverlaysMouse overlaysMouse, IOverlaysKeyboard overlaysKeyboard, IOverlaysScreenProvider screenProvider, IOverlaysGazeProvider gazeProvider)
        {
            _log = logger;
            _mouse = overlaysMouse;
            _keyboard = overlaysKeyboard;
            _screenProvider = screenProvider;
            _gazeProvider = gazeProvider;
            _continuousScroll = new ContinuousScroll(_mouse);

            _overlaysWorker.DoWork += BackgroundWorkerPress;
            _overlaysWorker.WorkerSupportsCancellation = true;
            // The loop starts at once and keeps running even when nothing is held.
            _overlaysWorker.RunWorkerAsync();
        }

        /// <summary>Creates a trigger action for the specified trigger type.</summary>
        /// <param name="type">The trigger type.</param>
        /// <param name="command">The command details informing the action.</param>
        /// <returns>The trigger action.</returns>
        public Action CreateTriggerAction(TriggerType type, global::Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Action command)
        {
            _log.TraceCallerData(ClassId, $"TriggerType=[{type}].");
            // Returns null when the command is null or its trigger type differs from the requested
            // one. CreateAction itself would throw on a null command.
            return command is null || command.Trigger.Type != type ? null : CreateAction(command);
        }

        /// <summary>Creates an action for the specified command information.</summary>
        /// <param name="command">The command information.</param>
        /// <returns>THe created action.</returns>
        /// <remarks>
        /// If both the <paramref name="command"/> keyboard and mouse inputs are not <see langword="null"/>,
        /// the created action will first handle the keyboard action and then the mouse action.
        /// </remarks>
        public Action CreateAction(global::Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Action command)
        {
            _log.TraceCallerData(ClassId);

            // The inputs are read now, so the returned action keeps these instances even if
            // command.Input is replaced later.
            var keyboardInput = command.Input.Keyboard;
            var mouseInput = command.Input.Mouse;

            // Keys are pressed and fully released before the mouse action runs, so they do not act
            // as modifiers for the click.
            return () =>
            {
                if (keyboardInput is not null)
                    KeyboardAction(keyboardInput);

                if (mouseInput is not null)
                    MouseAction(mouseInput);
            };
        }

        /// <summary>Creates an action to be executed when the overlay region is no longer focused.</summary>
        /// <param name="command">The command information.</param>
        /// <returns>The created action.</returns>
        public Action UnfocusAction(global::Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Action command)
        {
            // Only Hold triggers get an unfocus action. Every other type returns null, so callers
            // must use ?.Invoke.
            Action action = null;
            if (command.Trigger.Type == TriggerType.Hold)
            {
                action = () =>
                         {
                             if (command.Input?.Keyboard is not null)
                                 KeyboardReleaseAction(command.Input.Keyboard);
                             if (command.Input?.Mouse is not null)
                                 MouseReleaseAction(command.Input.Mouse);
                         };
            }
            return action;
        }

        /// <summary>Creates an action to be etecuted when the overlay region is focused.</summary>
        /// <param name="command">The command information.</param>
        /// <returns>The created action.</returns>
        public Action FocusAction(global::Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Action command)
        {
            Action action = null;
            if (command.Trigger.Type == TriggerType.Focus)
            {
                action = () =>
                         {
                             if (command.Input?.Keyboard is not null)
                                 KeyboardAction(command.Input.Keyboard);
                             if (command.Input?.Mouse is not null)
                                 MouseAction(command.Input.Mouse);
                         };
            }
            else if (command.Trigger.Type == TriggerType.Hold)
            {
                // For Hold, keys are only registered here. The actual presses happen on the worker
                // thread every HoldWaitInMs.
                action = () =>
                         {
                             if (command.Input?.Keyboard is not null)
                                 KeyboardHoldAction(command.Input.Keyboard);
                             if (command.Input?.Mouse is not null)
                                 MouseHoldAction(command.Input.Mouse);
                         };
            }

            return action;
        }

        /// <summary>Creates an action for the specified command informatio.</summary>
        /// <param name="command">The command information.</param>
        /// <returns>The created action.</returns>
        public Action ActivationAction(global::Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Action command)
        {
            Action action;
            // Only commands with no trigger act on activation. Focus and Hold act through
            // FocusAction and UnfocusAction instead.
            if (command.Trigger.Type is TriggerType.None)
            {
                action = () =>
                     {
                         if (command?.Input?.Keyboard is not null)
                             KeyboardAction(command?.Input?.Keyboard);
                         if (command?.Input?.Mouse is not null)
                             MouseAction(command?.Input?.Mouse);
                     };
            }
            else
            {
                action = null;
            }

            return action;
        }

        /// <summary>Stops the overly actions and runs any cleanup that was required.</summary>
        public void Stop()
        {
            // A Mutex is owned by the thread that took it, so WaitOne and ReleaseMutex must run on
            // the same thread.
            ListAccess.WaitOne();
            foreach (Key key in _pressedKeys)
                _keyboard.Release(key);
            foreach (MouseButton button in _pressedMouse)
                _mouse.Release(button);
            foreach (MouseButton button in _heldScreenButtons)
                _mouse.Release(button);

            _pressedKeys.Clear();
            _pressedMouse.Clear();
            _heldScreenButtons.Clear();
            ListAccess.ReleaseMutex();
            _continuousScroll.Stop();
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);

            // CancelAsync only sets a flag. The loop exits after its current delay of up to 75 ms
            // and then releases the held keys itself.
            _overlaysWorker.CancelAsync();
            _overlaysWorker.DoWork -= BackgroundWorkerPress;
            _overlaysWorker.Dispose();

            _continuousScroll.Stop();
            _continuousScroll.Dispose();
        }

        #region Hold commands

        /// <summary>Handles the keyboard hold action.</summary>
        /// <param name="keyboardInputs">The keyboard input details.</param>
        private void KeyboardHoldAction(KeyboardInput keyboardInputs)
        {
            // Guards _pressedKeys against the worker thread, which enumerates it on every pass.
            ListAccess.WaitOne();
            foreach (Key key in keyboardInputs.Keys)
                _pressedKeys.Add(key);
            ListAccess.ReleaseMutex();
        }

        /// <summary>Handles the keyboard hold release action.</summary>
        /// <param name="keyboardInputs">The keyboard input details.</param>
        private void KeyboardReleaseAction(KeyboardInput keyboardInputs)
        {
            ListAccess.WaitOne();
            // Releases in reverse order, so Ctrl+Shift+A releases A, then Shift, then Ctrl.
            foreach (Key key in keyboardInputs.Keys.Reverse())
            {
                _pressedKeys.Remove(key);
                _keyboard.Release(key);
            }
            ListAccess.ReleaseMutex();
        }

        /// <summary>Handles the mouse hold action.</summary>
        /// <param name="mouseInput">The mouse input details.</param>
        private void MouseHoldAction(MouseInput mouseInput)
        {
            // The location is resolved once here. After that, only gaze-origin buttons follow the
            // gaze, through the background loop.
            Point cursorLocation = mouseInput.Location.Origin == Origin.Gaze ? _gazeProvider.GazePoint : _screenProvider.GetPixelPosition(mouseInput.Location.ScreenPosition);

            //Until we find a better way to support mouse hold events, we will have to track the mouse input to determine the location of the mouse cursor.
            if (mouseInput.Location.Origin == Origin.Gaze)
            {
                ListAccess.WaitOne();
                _pressedMouse.Add(mouseInput.Button);
                ListAccess.ReleaseMutex();
            }
            else if (mouseInput.Button is not (MouseButton.ScrollUp or MouseButton.ScrollDown))
            {
                ListAccess.WaitOne();
                _heldScreenButtons.Add(mouseInput.Button);
                ListAccess.ReleaseMutex();
            }

            _mouse.CursorLocation = cursorLocation;

            switch (mouseInput.Button)
            {
                case MouseButton.ScrollUp:
                    // Scroll buttons start a continuous scroll instead of a press, and
                    // MouseReleaseAction stops it.
                    _continuousScroll.Start(ScrollDirection.Up);
                    break;
                case MouseButton.ScrollDown:
                    _continuousScroll.Start(ScrollDirection.Down);
                    break;
                default:
                    _mouse.Press(mouseInput.Button);
                    break;
            }
        }

        /// <summary>Handles the mouse hold release action.</summary>
        /// <param name="mouseInput">The mouse input details.</param>
        private void MouseReleaseAction(MouseInput mouseInput)
        {
            ListAccess.WaitOne();
            // _pressedMouse is a set, so one release stops cursor tracking even if two regions
            // hold the same button.
            _pressedMouse.Remove(mouseInput.Button);
            _heldScreenButtons.Remove(mouseInput.Button);
            ListAccess.ReleaseMutex();

            switch (mouseInput.Button)
            {
                case MouseButton.ScrollUp:
                case MouseButton.ScrollDown:
                    _continuousScroll.Stop();
                    break;
                default:
                    _mouse.Release(mouseInput.Button);
                    break;
            }
        }

        #endregion

        #region Standard commands

        /// <summary>Handles the mouse action.</summary>
        /// <param name="mouseInput">The mouse input details.</param>
        private void MouseAction(MouseInput mouseInput)
        {
            _log.TraceCallerData(ClassId, $"MouseInput=[{mouseInput?.Button}].");

            if (mouseInput is null)
                return;
            
            _mouse.CursorLocation = mouseInput.Location.Origin == Origin.Gaze ? _gazeProvider.GazePoint : _screenProvider.GetPixelPosition(mouseInput.Location.ScreenPosition);

            switch (mouseInput.Button)
            {
                case MouseButton.ScrollUp:
                    // A single activation scrolls 100 in one step. A held scroll moves 10 every 20
                    // ms instead.
                    _mouse.Scroll(DefaultScrollAmount, 0);
                    break;
                case MouseButton.ScrollDown:
                    _mouse.Scroll(-DefaultScrollAmount, 0);
                    break;
                default:
                    // Clicks gives the repeat count, for example 2 for a double click.
                    _mouse.Click(mouseInput.Button, mouseInput.Clicks);
                    break;
            }
        }

        /// <summary>Handles the keyboard action.</summary>
        /// <param name="keyboardInput">The mouse keyboard details.</param>
        private void KeyboardAction(KeyboardInput keyboardInput)
        {
            // The log line uses ?. because it runs before the null check.
            _log.TraceCallerData(ClassId, $"KeyboardInput=[{keyboardInput?.Keys.ToJson()}].");

            if (keyboardInput is null)
                return;

            // Keys are pressed in order and released in reverse, so the list acts as a chord.
            foreach (Key key in keyboardInput.Keys)
                _keyboard.Press(key);

            foreach (Key key in keyboardInput.Keys.Reverse())
                _keyboard.Release(key);
        }

        #endregion

        #region Work in progress

        private void BackgroundWorkerPress(object sender, DoWorkEventArgs e)
        {
            if (sender is not BackgroundWorker worker)
                return;

            // Pressing again every 75 ms gives held keys about 13 presses a second.
            while (!worker.CancellationPending)
            {
                ListAccess.WaitOne();

                if (_pressedKeys.Any())
                {
                    foreach (Key key in _pressedKeys)
                        _keyboard.Press(key);
                }

                if (_pressedMouse.Any())
                    _mouse.CursorLocation = _gazeProvider.GazePoint;

                ListAccess.ReleaseMutex();
                // The delay runs outside the mutex, so other threads can change the held lists
                // between passes.
                Task.Delay(HoldWaitInMs).Wait();
            }

            //Task cancelled.
            e.Cancel = worker.CancellationPending;

            ListAccess.WaitOne();
            // Works on a copy so the list itself is not reordered before it is cleared.
            List<Key> reversed = _pressedKeys.ToList();
            reversed.Reverse();
            foreach (Key key in reversed)
                _keyboard.Release(key);

            _pressedKeys.Clear();
            ListAccess.ReleaseMutex();
        }

        #endregion

        /// <summary>
        /// Static, so every factory instance in the process shares this lock.
        /// </summary>
        private static readonly Mutex ListAccess = new();
    }
}
