// Stands in for the host app's keyboard service (the host is not in the tree): sends keys to Windows.
using System.Runtime.InteropServices;
using System.Windows.Input;

namespace Briteza.Phoenix.Wpf.Common.Input.Keyboard
{
    public interface IKeyboard
    {
        void ClickKey(Key key);
        void PressKey(Key key);
        void ReleaseKey(Key key);
    }

    /// <summary>Sends key presses and releases with user32 keybd_event.</summary>
    public class Keyboard : IKeyboard
    {
        private const uint KeyEventKeyUp = 0x0002;

        public void ClickKey(Key key)
        {
            PressKey(key);
            ReleaseKey(key);
        }

        public void PressKey(Key key) => keybd_event((byte) KeyInterop.VirtualKeyFromKey(key), 0, 0, 0);

        public void ReleaseKey(Key key) => keybd_event((byte) KeyInterop.VirtualKeyFromKey(key), 0, KeyEventKeyUp, 0);

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte virtualKey, byte scanCode, uint flags, nuint extraInfo);
    }
}
