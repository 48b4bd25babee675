namespace Tobii.Tech.NETCommon.Input
{
    /// <summary>
    /// Windows virtual-key codes (VK_*). Several names stand for one code, since callers spell keys in
    /// the Win32 form (VK_SHIFT), the shortcut-string form (LEFT_CTRL) and the plain form (Escape).
    /// </summary>
    public enum VirtualKey
    {
        None = 0, NONE = None,
        LeftMouseButton = 0x01, RightMouseButton = 0x02, Cancel = 0x03, MiddleMouseButton = 0x04, XButton1 = 0x05, XButton2 = 0x06,
        Back = 0x08, VK_BACK = Back, Tab = 0x09, Clear = 0x0C, Return = 0x0D, VK_RETURN = Return,
        SHIFT = 0x10, VK_SHIFT = SHIFT, CTRL = 0x11, VK_CONTROL = CTRL, ALT = 0x12, VK_MENU = ALT,
        Pause = 0x13, CapsLock = 0x14, Escape = 0x1B, VK_ESCAPE = Escape, Space = 0x20, VK_SPACE = Space,
        PageUp = 0x21, PageDown = 0x22, End = 0x23, Home = 0x24,
        Left = 0x25, ArrowLeft = Left, VK_LEFT = Left, Up = 0x26, ArrowUp = Up, VK_UP = Up,
        Right = 0x27, ArrowRight = Right, VK_RIGHT = Right, Down = 0x28, ArrowDown = Down, VK_DOWN = Down,
        Select = 0x29, Print = 0x2A, Execute = 0x2B, PrintScreen = 0x2C, Insert = 0x2D, Delete = 0x2E, VK_DELETE = Delete, Help = 0x2F,
        D0 = 0x30, VK_LETTER_0 = D0, D1 = 0x31, VK_1 = D1, D2 = 0x32, D3 = 0x33, D4 = 0x34, D5 = 0x35, D6 = 0x36, D7 = 0x37, D8 = 0x38, D9 = 0x39,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, VK_LETTER_Z = Z,
        LEFT_WINDOWS = 0x5B, LeftWindows = LEFT_WINDOWS, LeftWindow = LEFT_WINDOWS, VK_LWIN = LEFT_WINDOWS,
        RIGHT_WINDOWS = 0x5C, RightWindows = RIGHT_WINDOWS, VK_RWIN = RIGHT_WINDOWS, APP = 0x5D, Sleep = 0x5F,
        NumPad0 = 0x60, VK_NP_0 = NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9, VK_NP_9 = NumPad9,
        Multiply = 0x6A, Add = 0x6B, Separator = 0x6C, Subtract = 0x6D, Decimal = 0x6E, Divide = 0x6F,
        F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        NumLock = 0x90, ScrollLock = 0x91,
        LEFT_SHIFT = 0xA0, VK_LSHIFT = LEFT_SHIFT, RIGHT_SHIFT = 0xA1, VK_RSHIFT = RIGHT_SHIFT,
        LEFT_CTRL = 0xA2, VK_LCONTROL = LEFT_CTRL, RIGHT_CTRL = 0xA3, VK_RCONTROL = RIGHT_CTRL,
        LEFT_ALT = 0xA4, VK_LMENU = LEFT_ALT, RIGHT_ALT = 0xA5, VK_RMENU = RIGHT_ALT,
        VK_OEM_1 = 0xBA, OemPlus = 0xBB, OemComma = 0xBC, OemMinus = 0xBD, OemPeriod = 0xBE, VK_OEM_2 = 0xBF, VK_OEM_3 = 0xC0,
        VK_OEM_4 = 0xDB, VK_OEM_5 = 0xDC, VK_OEM_6 = 0xDD, VK_OEM_7 = 0xDE, VK_OEM_8 = 0xDF, VK_OEM_102 = 0xE2,
    }
}
