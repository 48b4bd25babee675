namespace ZalreRia.SharedComponents.IO.Keyboard
{
    using System.Windows.Input;

    /// <summary>
    /// Sends keys to the system as if typed.
    /// </summary>
    public interface IKeyboard
    {
        void PressKey(Key key);

        void ReleaseKey(Key key);

        /// <summary>
        /// Presses and releases the key.
        /// </summary>
        void ClickKey(Key key);
    }
}
