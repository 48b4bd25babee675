namespace Briteza.Overlays.Core.Models.Overlays.Regions.Commands.Inputs.Keyboard
{
    /// <summary>
    /// A keyboard key; the value is its Windows virtual-key code.
    /// </summary>
    public enum Key
    {
        None = 0,
        Back = 0x08, Tab = 0x09, Enter = 0x0D, Pause = 0x13, CapsLock = 0x14, Escape = 0x1B, Space = 0x20,
        PageUp = 0x21, PageDown = 0x22, End = 0x23, Home = 0x24, Left = 0x25, Up = 0x26, Right = 0x27, Down = 0x28,
        PrintScreen = 0x2C, Insert = 0x2D, Delete = 0x2E,
        D0 = 0x30, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 0x41, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LWin = 0x5B, RWin = 0x5C, Apps = 0x5D,
        NumPad0 = 0x60, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 0x6A, Add = 0x6B, Subtract = 0x6D, Decimal = 0x6E, Divide = 0x6F,
        F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumLock = 0x90, Scroll = 0x91,
        LeftShift = 0xA0, RightShift = 0xA1, LeftCtrl = 0xA2, RightCtrl = 0xA3, LeftAlt = 0xA4, RightAlt = 0xA5,
        VolumeMute = 0xAD, VolumeDown = 0xAE, VolumeUp = 0xAF,
        MediaNextTrack = 0xB0, MediaPreviousTrack = 0xB1, MediaStop = 0xB2, MediaPlayPause = 0xB3,
    }
}
