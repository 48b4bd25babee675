using System;

namespace Tobii.Tech.NETCommon.Input
{
    /// <summary>
    /// Modifiers held with a key. Each side has its own bit, and the plain name (Ctrl, Shift, Alt, Win)
    /// is both sides together, which is what a token sets whenever either side is down and what a
    /// shortcut asks for. Any and All accept every combination.
    /// </summary>
    [Flags]
    public enum ModifierKeys
    {
        None = 0,

        LeftShift = 0x001, RightShift = 0x002, Shift = LeftShift | RightShift, AnyShift = Shift,
        LeftCtrl = 0x004, RightCtrl = 0x008, Ctrl = LeftCtrl | RightCtrl,
        LeftAlt = 0x010, RightAlt = 0x020, Alt = LeftAlt | RightAlt, AnyAlt = Alt,
        LeftWin = 0x040, RightWin = 0x080, Win = LeftWin | RightWin,

        /// <summary>
        /// Mouse buttons held as modifiers.
        /// </summary>
        XButton1 = 0x100, XButton2 = 0x200, LeftMouseDown = 0x400, RightMouseDown = 0x800,

        /// <summary>
        /// The mouse-button modifiers, which a trigger never counts as extra.
        /// </summary>
        TobiiModifiers = XButton1 | XButton2 | LeftMouseDown | RightMouseDown,

        Any = ~0, All = Any,

        LeftControl = LeftCtrl, RightControl = RightCtrl, Control = Ctrl, AnyControl = Ctrl,
        Windows = Win, WinKeys = Win, AnyWin = Win,
        ShiftLeft = LeftShift, ControlLeft = LeftCtrl, ControlRight = RightCtrl, AltLeft = LeftAlt, WinLeft = LeftWin, WinRight = RightWin,
    }
}
