namespace ZalreRia.SharedComponents.Utilities.Keyboard
{
    /// <summary>
    /// Tells whether the user is typing on the physical keyboard.
    /// </summary>
    public class KeyboardTypingEventArgs : System.EventArgs
    {
        public KeyboardTypingEventArgs(bool isTyping)
        {
            IsTyping = isTyping;
        }

        public bool IsTyping { get; private set; }
    }
}
