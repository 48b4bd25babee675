namespace ZalreRia.SharedComponents.Shortcuts.Executers.Key
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using IO.Keyboard;
    using Shortcuts.Key;

    /// <summary>
    /// Plays a key sequence. Modifiers are held down until the next non-modifier key is clicked, so
    /// each chord is built from the modifiers that come before its key.
    /// </summary>
    public class KeyShortcutExecuter : IKeyShortcutExecuter
    {
        #region Fields

        private readonly IKeyboard _keyboard;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="KeyShortcutExecuter"/>.
        /// </summary>
        /// <param name="keyboard">The keyboard.</param>
        public KeyShortcutExecuter(IKeyboard keyboard)
        {
            _keyboard = keyboard;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the specified <paramref name="shortcut"/>.
        /// </summary>
        /// <param name="shortcut">The shortcut to execute.</param>
        /// <returns>True if the <paramref name="shortcut"/> was executed successfully, otherwise False.</returns>
        public bool Execute(KeyShortcut shortcut)
        {
            if (shortcut == null)
            {
                return false;
            }

            return Execute(shortcut.Keys);
        }

        /// <summary>
        /// Executes the specified <paramref name="keys"/>.
        /// </summary>
        /// <param name="keys">The keys to execute.</param>
        /// <returns>True if the <paramref name="keys"/> was executed successfully, otherwise False.</returns>
        public virtual bool Execute(IEnumerable<Key> keys)
        {
            // A null sequence is a failure. An empty sequence sends nothing and still returns
            // true.
            if (keys == null)
            {
                return false;
            }

            // Keys that have been "pressed" but not "released". We need to keep track of this until
            // we hit a key that is not a modifier, at which point we can "release" all the previously
            // pressed keys.
            var pressedKeys = new List<Key>();

            // Example: [LeftCtrl, LeftShift, Esc, LeftAlt] holds Ctrl and Shift, clicks Esc,
            // releases Ctrl then Shift, then presses Alt. Alt is released by the trailing cleanup.
            foreach (var key in keys)
            {
                if (IsModifier(key))
                {
                    _keyboard.PressKey(key);
                    pressedKeys.Add(key);
                }
                else // Non-modifier key
                {
                    _keyboard.ClickKey(key);
                        
                    // Releases go in the order the keys were pressed, not reversed.
                    foreach (var pressedKey in pressedKeys)
                    {
                        _keyboard.ReleaseKey(pressedKey);
                    }
                    
                    pressedKeys.Clear();
                }
            }

            // Modifiers with no key after them, such as a trailing Alt, must still be released, or
            // they stay held down in the system.
            if (pressedKeys.Any())
            {
                foreach (var pressedKey in pressedKeys)
                {
                    _keyboard.ReleaseKey(pressedKey);
                }
                pressedKeys.Clear();
            }
            
            // Always true once keys is non-null, because the keyboard calls give no result to
            // check.
            return true;
        }

        /// <summary>
        /// Determines whether <paramref name="key"/> is a keyboard modifier.
        /// </summary>
        /// <param name="key">The key to check.</param>
        /// <returns>True if <paramref name="key"/> is a keyboard modifier, otherwise False.</returns>
        private static bool IsModifier(Key key)
        {
            // Both left and right variants count, together with the Windows keys, so any of them
            // can start a chord.
            return key == Key.LeftAlt || key == Key.RightAlt ||
                   key == Key.LeftCtrl || key == Key.RightCtrl ||
                   key == Key.LeftShift || key == Key.RightShift ||
                   key == Key.LWin || key == Key.RWin;
        }

        #endregion
    }
}
