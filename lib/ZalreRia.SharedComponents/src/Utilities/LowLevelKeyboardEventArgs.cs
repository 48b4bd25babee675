namespace ZalreRia.SharedComponents.Utilities
{
    using System.Windows.Input;

    /// <summary>
    /// Keyboard messages a low-level hook reports (the Windows message numbers).
    /// </summary>
    public enum KeyMessage
    {
        KeyDown = 0x0100,
        KeyUp = 0x0101,
        SysKeyDown = 0x0104,
        SysKeyUp = 0x0105
    }

    /// <summary>
    /// One key event from a low-level keyboard hook.
    /// </summary>
    public class LowLevelKeyboardEventArgs : System.EventArgs
    {
        public LowLevelKeyboardEventArgs(Key key, KeyMessage keyMessage, bool injected)
        {
            Key = key;
            KeyMessage = keyMessage;
            Injected = injected;
        }

        public Key Key { get; private set; }

        public KeyMessage KeyMessage { get; private set; }

        /// <summary>
        /// True when the event was synthesized by software rather than typed.
        /// </summary>
        public bool Injected { get; private set; }
    }
}
