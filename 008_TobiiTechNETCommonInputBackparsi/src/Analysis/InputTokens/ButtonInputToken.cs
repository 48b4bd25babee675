/*
 * Abstract token for a button press or release that records the button, its state, a repeat count
 * starting at 1, and a snapshot of held modifiers. The constructor queries IInputRequests for each
 * modifier key and both extra mouse buttons. It ORs the matching ModifierKeys flags into
 * Modifiers, so the snapshot reflects what requests reports when the token is created.
 */
using System;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens
{
    public abstract class ButtonInputToken : InputToken
    {
        public VirtualKey Button { get; set; }

        public ButtonState State { get; set; }

        public ModifierKeys Modifiers { get; private set; }

        /// <summary>
        /// Starts at 1; the analyzers that create tokens raise it for quick repeats of the same
        /// button.
        /// </summary>
        public int Repeat { get; set; }

        protected ButtonInputToken(VirtualKey buttonData, ButtonState state, DateTime timeStamp, IInputRequests requests)
            : base(timeStamp)
        {
            Button = buttonData;
            State = state;
            Repeat = 1;
            Modifiers = ModifierKeys.None;

            var isLeftShiftDown = requests.IsKeyDown(VirtualKey.VK_LSHIFT);
            var isRightShiftDown = requests.IsKeyDown(VirtualKey.VK_RSHIFT);
            var isShiftDown = requests.IsKeyDown(VirtualKey.VK_SHIFT);

            // The generic Shift flag is set when either side or the generic VK_SHIFT code reads as
            // down. With only right Shift held, Modifiers ends up as RightShift together with
            // Shift.
            var shiftDown = isLeftShiftDown || isRightShiftDown || isShiftDown;

            var isLeftCtrlDown = requests.IsKeyDown(VirtualKey.VK_LCONTROL);
            var isRightCtrlDown = requests.IsKeyDown(VirtualKey.VK_RCONTROL);
            var isCtrlDown = requests.IsKeyDown(VirtualKey.VK_CONTROL);

            var ctrlDown = isLeftCtrlDown || isRightCtrlDown || isCtrlDown;

            var isLeftAltDown = requests.IsKeyDown(VirtualKey.VK_LMENU);
            var isRightAltDown = requests.IsKeyDown(VirtualKey.VK_RMENU);
            var isAltDown = requests.IsKeyDown(VirtualKey.VK_MENU);

            var altDown = isLeftAltDown || isRightAltDown || isAltDown;

            // The two extra mouse buttons are recorded as modifiers alongside the keyboard keys.
            var isXButton1MouseButtonDown = requests.IsMouseButtonDown(MouseButton.XBUTTON1);
            var isXButton2MouseButtonDown = requests.IsMouseButtonDown(MouseButton.XBUTTON2);

            var isLeftWindowsDown = requests.IsKeyDown(VirtualKey.VK_LWIN);
            var isRightWindowsDown = requests.IsKeyDown(VirtualKey.VK_RWIN);

            // Unlike Shift, Ctrl and Alt, there is no generic Windows key query, so Win comes from
            // the left or right key only.
            var windowsDown = isLeftWindowsDown || isRightWindowsDown;

            // Each ternary ORs in 0 when its key is up, leaving Modifiers unchanged, so flags
            // build up from None.
            Modifiers |= isLeftShiftDown ? ModifierKeys.LeftShift : 0;
            Modifiers |= isRightShiftDown ? ModifierKeys.RightShift : 0;

            Modifiers |= shiftDown ? ModifierKeys.Shift : 0;

            Modifiers |= isLeftCtrlDown ? ModifierKeys.LeftCtrl : 0;
            Modifiers |= isRightCtrlDown ? ModifierKeys.RightCtrl : 0;

            Modifiers |= ctrlDown ? ModifierKeys.Ctrl : 0;

            Modifiers |= isLeftAltDown ? ModifierKeys.LeftAlt : 0;
            Modifiers |= isRightAltDown ? ModifierKeys.RightAlt : 0;

            Modifiers |= altDown ? ModifierKeys.Alt : 0;

            Modifiers |= isXButton1MouseButtonDown ? ModifierKeys.XButton1 : 0;
            Modifiers |= isXButton2MouseButtonDown ? ModifierKeys.XButton2 : 0;

            Modifiers |= isLeftWindowsDown ? ModifierKeys.LeftWin : 0;
            Modifiers |= isRightWindowsDown ? ModifierKeys.RightWin : 0;

            Modifiers |= windowsDown ? ModifierKeys.Win : 0;
        }
    }
}
