namespace ZalreRia.SharedComponents.IO.Keyboard
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Input;

    /// <summary>
    /// Sends keys to the system input stream (keybd_event).
    /// </summary>
    public class Keyboard : IKeyboard
    {
        private const uint KeyEventFExtendedKey = 0x0001;
        private const uint KeyEventFKeyUp = 0x0002;

        public void PressKey(Key key)
        {
            Send(key, 0);
        }

        public void ReleaseKey(Key key)
        {
            Send(key, KeyEventFKeyUp);
        }

        public void ClickKey(Key key)
        {
            PressKey(key);
            ReleaseKey(key);
        }

        private static void Send(Key key, uint flags)
        {
            if (IsExtended(key))
            {
                flags |= KeyEventFExtendedKey;
            }

            keybd_event((byte)KeyInterop.VirtualKeyFromKey(key), 0, flags, UIntPtr.Zero);
        }

        private static bool IsExtended(Key key)
        {
            switch (key)
            {
                case Key.RightAlt:
                case Key.RightCtrl:
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                case Key.Insert:
                case Key.Delete:
                case Key.Home:
                case Key.End:
                case Key.PageUp:
                case Key.PageDown:
                case Key.LWin:
                case Key.RWin:
                case Key.Apps:
                    return true;
                default:
                    return false;
            }
        }

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, UIntPtr extraInfo);
    }
}
