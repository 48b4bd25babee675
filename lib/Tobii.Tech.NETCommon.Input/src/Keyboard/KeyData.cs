using Tobii.Tech.NETCommon.Input.Mouse;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Input.Keyboard
{
    /// <summary>
    /// One key or mouse-button event with the modifiers held when it happened, read from the
    /// keyboard state as the data is built.
    /// </summary>
    public class KeyData : InputDataBase
    {
        public KeyData(
            MonotonicTimestamp timeStamp,
            long timeStampNative,
            bool isInjected,
            VirtualKey key,
            ScanCode scanCode,
            bool isExtendedKey,
            ButtonState buttonState,
            IKeyboardStateReader keyboardState) : base(timeStamp, timeStampNative, isInjected)
        {
            Key = key;
            ScanCode = scanCode;
            IsIsExtendedKey = isExtendedKey;
            ButtonState = buttonState;
            IsCtrlKeyDown = keyboardState.IsKeyDown(VirtualKey.CTRL);
            IsShiftKeyDown = keyboardState.IsKeyDown(VirtualKey.SHIFT);
            IsAltKeyDown = keyboardState.IsKeyDown(VirtualKey.ALT);
            IsLeftWinKeyDown = keyboardState.IsKeyDown(VirtualKey.LEFT_WINDOWS);
            IsRightWinKeyDown = keyboardState.IsKeyDown(VirtualKey.RIGHT_WINDOWS);
        }

        /// <summary>
        /// A mouse button event as key data, so acquisition profiles treat buttons like keys.
        /// </summary>
        public static KeyData CreateFrom(MouseHookData mouseHookData)
        {
            return new KeyData(MonotonicTimestamp.Now(), mouseHookData.TimestampNative, mouseHookData.IsInjected,
                mouseHookData.Button.ToVirtualKey(), default(ScanCode), false, mouseHookData.State, mouseHookData.KeyboardState);
        }

        public VirtualKey Key { get; private set; }

        public VirtualKey VirtualKeyCode => Key;

        public ScanCode ScanCode { get; private set; }

        public bool IsIsExtendedKey { get; private set; }

        public ButtonState ButtonState { get; private set; }

        public bool IsCtrlKeyDown { get; private set; }

        public bool IsShiftKeyDown { get; private set; }

        public bool IsAltKeyDown { get; private set; }

        public bool IsLeftWinKeyDown { get; private set; }

        public bool IsRightWinKeyDown { get; private set; }
    }
}
