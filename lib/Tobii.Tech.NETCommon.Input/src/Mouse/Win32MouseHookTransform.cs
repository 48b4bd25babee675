using Tobii.Tech.NETCommon.Hooks;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.Mouse
{
    /// <summary>
    /// Decodes the message and data of a low-level mouse hook event into button and wheel events.
    /// </summary>
    public class Win32MouseHookTransform
    {
        private const int LlmhfInjected = 0x01;

        private readonly IKeyboardStateReader _keyboardStateReader;

        public Win32MouseHookTransform(IKeyboardStateReader keyboardStateReader)
        {
            _keyboardStateReader = keyboardStateReader;
        }

        /// <summary>
        /// Returns null for messages that are neither a button nor the wheel (such as moves), and a
        /// NotSupported event for an extra button other than the first two.
        /// </summary>
        public MouseHookData Transform(int message, Win32MouseHookStruct data)
        {
            switch (message)
            {
                case 0x0201: // WM_LBUTTONDOWN
                    return Create(MouseHookEvent.Down, MouseButton.Left, data);
                case 0x0202: // WM_LBUTTONUP
                    return Create(MouseHookEvent.Up, MouseButton.Left, data);
                case 0x0204: // WM_RBUTTONDOWN
                    return Create(MouseHookEvent.Down, MouseButton.Right, data);
                case 0x0205: // WM_RBUTTONUP
                    return Create(MouseHookEvent.Up, MouseButton.Right, data);
                case 0x0207: // WM_MBUTTONDOWN
                    return Create(MouseHookEvent.Down, MouseButton.Middle, data);
                case 0x0208: // WM_MBUTTONUP
                    return Create(MouseHookEvent.Up, MouseButton.Middle, data);
                case 0x020B: // WM_XBUTTONDOWN
                case 0x020C: // WM_XBUTTONUP
                    // The high word of the mouse data names the extra button.
                    var xButton = (data.MouseData >> 16) & 0xFFFF;
                    var hookEvent = xButton != 1 && xButton != 2 ? MouseHookEvent.NotSupported : message == 0x020B ? MouseHookEvent.Down : MouseHookEvent.Up;
                    return Create(hookEvent, xButton == 2 ? MouseButton.XButton2 : MouseButton.XButton1, data);
                case 0x020A: // WM_MOUSEWHEEL
                case 0x020E: // WM_MOUSEHWHEEL
                    return Create(MouseHookEvent.Wheel, MouseButton.Middle, data);
                default:
                    return null;
            }
        }

        private MouseHookData Create(MouseHookEvent hookEvent, MouseButton button, Win32MouseHookStruct data)
        {
            var state = hookEvent == MouseHookEvent.Up ? ButtonState.Up : ButtonState.Down;
            return new MouseHookData(hookEvent, button, state, (data.Flags & LlmhfInjected) != 0, data.Time, _keyboardStateReader);
        }
    }
}
