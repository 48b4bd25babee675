using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.Mouse
{
    /// <summary>
    /// Kind of a low-level mouse hook event.
    /// </summary>
    public enum MouseHookEvent
    {
        NotSupported,
        Down,
        Up,
        Wheel,
    }

    /// <summary>
    /// A low-level mouse hook event, decoded by Win32MouseHookTransform.
    /// </summary>
    public class MouseHookData
    {
        internal MouseHookData(MouseHookEvent hookEvent, MouseButton button, ButtonState state, bool isInjected, long timestampNative, IKeyboardStateReader keyboardState)
        {
            Event = hookEvent;
            Button = button;
            State = state;
            IsInjected = isInjected;
            TimestampNative = timestampNative;
            KeyboardState = keyboardState;
        }

        public MouseHookEvent Event { get; private set; }

        public MouseButton Button { get; private set; }

        public ButtonState State { get; private set; }

        public bool IsInjected { get; private set; }

        public long TimestampNative { get; private set; }

        /// <summary>
        /// Read for the modifiers when the event becomes key data.
        /// </summary>
        internal IKeyboardStateReader KeyboardState { get; private set; }
    }
}
