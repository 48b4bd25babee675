namespace ZalreRia.SharedComponents.Utilities.Keyboard
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Extensions;

    /// <summary>
    /// Watches all keyboard input through its own low-level hook and reports typing: a key typed
    /// on the physical keyboard (not injected, not one of the ignored keys) starts it, and it ends
    /// once no such key has been typed for <see cref="TypingTimeout"/>.
    /// </summary>
    public sealed class KeyboardTypingController : DisposableBase
    {
        private static readonly TimeSpan TypingTimeout = TimeSpan.FromSeconds(1);

        private readonly HashSet<Key> _ignoredKeys;
        private readonly LowLevelKeyboardHook _hook;
        private readonly DispatcherTimer _typingTimer;
        private bool _isTyping;

        /// <param name="dispatcher">The dispatcher whose thread hosts the hook and raises the event.</param>
        /// <param name="ignoredKeys">Keys that never count as typing (switch keys, modifiers).</param>
        public KeyboardTypingController(Dispatcher dispatcher, params Key[] ignoredKeys)
        {
            _ignoredKeys = new HashSet<Key>(ignoredKeys);
            _typingTimer = new DispatcherTimer(TypingTimeout, DispatcherPriority.Normal, OnTypingTimeout, dispatcher) { IsEnabled = false };
            _hook = new LowLevelKeyboardHook(dispatcher);
            _hook.KeyboardKeyPressed += OnKeyboardKeyPressed;
        }

        public event EventHandler<KeyboardTypingEventArgs> KeyboardTypingChanged;

        protected override void Dispose(bool disposeManaged)
        {
            _typingTimer.Stop();
            _hook.KeyboardKeyPressed -= OnKeyboardKeyPressed;
            _hook.Dispose();
        }

        private void OnKeyboardKeyPressed(object sender, LowLevelKeyboardEventArgs e)
        {
            if (e.Injected || _ignoredKeys.Contains(e.Key) || (e.KeyMessage != KeyMessage.KeyDown && e.KeyMessage != KeyMessage.SysKeyDown))
            {
                return;
            }

            _typingTimer.Stop();
            _typingTimer.Start();
            SetTyping(true);
        }

        private void OnTypingTimeout(object sender, System.EventArgs e)
        {
            _typingTimer.Stop();
            SetTyping(false);
        }

        private void SetTyping(bool isTyping)
        {
            if (_isTyping == isTyping)
            {
                return;
            }

            _isTyping = isTyping;
            KeyboardTypingChanged.Raise(this, new KeyboardTypingEventArgs(isTyping));
        }
    }
}
