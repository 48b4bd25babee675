/*
 * Turns raw mouse input from a low-level provider into IMouse move, button, double-click and wheel
 * events, each stamped with the current cursor position. Each input is first filtered by source
 * (internally injected, externally injected or raw) against the flags given at construction. It is
 * then dropped if the cursor position is unknown. Button and wheel data are handled before
 * movement, and move events are limited to one per more than 12 ms. Register and Unregister attach
 * and detach the single handler on the provider.
 */
using System;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Input.RawInput;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Timing;
using Mathematics = Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.EyeX.Interaction.Core.Input.Mouse
{
    /// <summary>
    /// Temp class from NET-1369. Until we have reliable logic that determines high cursor jump distance, we will move
    /// the cursor for every move event that is at least 12 ms from the previous one.
    /// </summary>
    public class CustomRawInputMouseDevice : IMouse
    {
        // Classes that we need to create an IMouse instance
        private readonly IMouseLowLevelInputProvider _mouseLowLevelInputProvider;
        private readonly ITimestamper _timestamper;
        private readonly ICursorPositionManager _cursorPositionManager;

        // PROPERTIES

        private readonly EventSourceType _eventSources;

        /// <summary>
        /// Millisecond timestamp of the last forwarded move. It is set at construction, so movement
        /// in the first 12 ms after creation is dropped.
        /// </summary>
        private double _lastMouseMove;
        /// <summary>
        /// Millisecond timestamp of the last button release, used for the 500 ms double-click
        /// window. It starts at 0.
        /// </summary>
        private double _lastMouseUp;
        // Events from IMouse interface
        public event EventHandler<MouseMoveEventArgs> MouseMove;
        public event EventHandler<MouseButtonEventArgs> MouseDown;
        public event EventHandler<MouseButtonEventArgs> MouseUp;
        public event EventHandler<MouseButtonEventArgs> MouseDoubleClick;
        public event EventHandler<MouseWheelEventArgs> MouseWheel;
        public bool IsRegistered { get; private set; }

        public CustomRawInputMouseDevice(EventSourceType eventSourceType,IMouseLowLevelInputProvider mouseLowLevelInputProvider,ITimestamper timestamper,ICursorPositionManager cursorPositionManager)
        {
            _eventSources = eventSourceType;


            _mouseLowLevelInputProvider = mouseLowLevelInputProvider;
            _timestamper = timestamper;
            _cursorPositionManager = cursorPositionManager;
            _lastMouseMove = timestamper.GetTimestampMs();
        }

        public void Register()
        {
            // The guard keeps a second Register from subscribing the handler twice.
            if (IsRegistered) return;
            IsRegistered = true;

            _mouseLowLevelInputProvider.NewInput += OnMouseLowLevelInputData;
        }

        public void Unregister()
        {
            IsRegistered = false;
            _mouseLowLevelInputProvider.NewInput -= OnMouseLowLevelInputData;
        }

        private void OnMouseLowLevelInputData(object sender, RawMouseInputDataEventArgs args)
        {
            // A zero device handle is how the code tells injected input apart from input of a
            // device.
            var isInjected = args.RawInput.Header.DeviceHandle == IntPtr.Zero;
            var rawMouse = args.RawInput.Data.Mouse;

            // Determine event source
            // Injected tobii driver
            if (rawMouse.ExtraInformation == 4325377u)
            {
                // Events carrying this ExtraInformation marker are tested first, so they count as
                // internally injected even when their device handle is also zero.
                if (_eventSources.HasFlag(EventSourceType.InjectedInternally) == false)
                {
                    return;
                }
            }
            // Injected from some other driver
            else if (isInjected)
            {
                if (_eventSources.HasFlag(EventSourceType.InjectedExternally) == false)
                {
                    return;
                }
            }
            // Regular mouse and touch
            else
            {
                if (_eventSources.HasFlag(EventSourceType.Raw) == false)
                {
                    return;
                }
            }

            // Update event args with the current time
            var hasTimestamper = MonotonicTimestamp.Now();
            // The raw ticks of the monotonic stamp are read as TimeSpan ticks and truncated to
            // whole milliseconds for the events' internal time.
            var internalTime = (long)TimeSpan.FromTicks(hasTimestamper.RawTicks).TotalMilliseconds;

            var cursorPosition = _cursorPositionManager.CurrentPosition;
            // Without a cursor position, no event of any kind is raised for this input.
            if (!cursorPosition.HasValue)
            {
                return;
            }

            if (rawMouse.Buttons > 0)
            {
                // Wheel input raises a wheel event and then still falls through to the movement
                // handling below.
                if (rawMouse.ButtonsInfo.ButtonFlags == 1024)
                {
                    HandleMouseWheelData(rawMouse, hasTimestamper, internalTime, isInjected, cursorPosition.Value);

                }
                else if (HandleMouseButtonData(rawMouse, internalTime, isInjected, cursorPosition.Value))
                {
                    // Unrecognised button values end processing here, so their movement is not
                    // forwarded. Recognised buttons fall through and may also raise a move.
                    return;
                }
            }

            HandleMouseMoveData(rawMouse, internalTime, isInjected, cursorPosition.Value);

        }

        private void HandleMouseWheelData(User32Facade.RawMouse mouse, MonotonicTimestamp now, long internalTime, bool isInjected, Mathematics.Vector2 pos)
        {
            // Only the direction is kept. Casting to short reads the 16-bit data as signed, so 120
            // gives 1 and 65416, which becomes -120, gives -1.
            var delta = Math.Sign((short)mouse.ButtonsInfo.ButtonData);

            var mouseEventArgs = new MouseWheelEventArgs(new MouseWheelData(now, internalTime, isInjected, pos, delta, ScrollDirection.Vertical));
            MouseWheel?.Invoke(this, mouseEventArgs);
        }

        /// <summary>
        /// Returns true when mouse.Buttons matches none of the single press or release values
        /// below, which tells the caller to stop. A combined value such as 3 (1 and 2 together)
        /// falls to default.
        /// </summary>
        private bool HandleMouseButtonData(User32Facade.RawMouse mouse, long internalTime, bool isInjected, Mathematics.Vector2 pos)
        {
            MouseButton mouseButton;
            ButtonState buttonState;

            switch (mouse.Buttons)
            {
                // Left button down / up
                case 1:
                case 2:
                    mouseButton = MouseButton.Left;
                    buttonState = mouse.Buttons == 1 ? ButtonState.Pressed : ButtonState.Released;
                    break;
                // Right button down / up
                case 4:
                case 8:
                    mouseButton = MouseButton.Right;
                    buttonState = mouse.Buttons == 4 ? ButtonState.Pressed : ButtonState.Released;
                    break;
                // Middle button down / up
                case 16:
                case 32:
                    mouseButton = MouseButton.Middle;
                    buttonState = mouse.Buttons == 16 ? ButtonState.Pressed : ButtonState.Released;
                    break;
                // Button 4 down / up
                case 64:
                case 128:
                    mouseButton = MouseButton.XButton1;
                    buttonState = mouse.Buttons == 64 ? ButtonState.Pressed : ButtonState.Released;
                    break;
                // Button 5 down / up
                case 256:
                case 512:
                    mouseButton = MouseButton.XButton2;
                    buttonState = mouse.Buttons == 256 ? ButtonState.Pressed : ButtonState.Released;
                    break;
                default:
                    return true;
            }

            var mouseEventArgs = new MouseButtonEventArgs(new MouseButtonData(MonotonicTimestamp.Now(), internalTime, isInjected, pos, mouseButton, buttonState));
            if (buttonState == ButtonState.Pressed)
            {
                MouseDown?.Invoke(this, mouseEventArgs);
                // A press within 500 ms of the last release also raises MouseDoubleClick after
                // MouseDown. For example, a release at 1000 ms and a press at 1300 ms give 300, so
                // both events fire.
                var time = _timestamper.GetTimestampMs() - _lastMouseUp;
                if (time <= 500)
                    MouseDoubleClick?.Invoke(this, mouseEventArgs);
            }
            else
            {
                MouseUp?.Invoke(this, mouseEventArgs);
                _lastMouseUp = _timestamper.GetTimestampMs();
            }
            return false;
        }

        private void HandleMouseMoveData(User32Facade.RawMouse mouse, long internalTime, bool isInjected, Mathematics.Vector2 pos)
        {
            // If any mouse movement and it was more than 12 ms since the last movement
            if ((mouse.LastX != 0 || mouse.LastY != 0) && _timestamper.GetTimestampMs() - _lastMouseMove > 12)
            {
                _lastMouseMove = _timestamper.GetTimestampMs();
                var mouseEventArgs = new MouseMoveEventArgs(new MouseMoveData(MonotonicTimestamp.Now(), internalTime, isInjected, pos, new Mathematics.Vector2(mouse.LastX, mouse.LastY)));
                MouseMove?.Invoke(this, mouseEventArgs);
            }
        }
    }
}
