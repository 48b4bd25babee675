/*
 * Converts keyboard key-down and key-up events into KeyboardInputToken entries in the shared
 * InputHistory. Injected keys are filtered through a strategy, and a per-key down map lets through
 * only the first down of a held key and only one up per down. When a new token follows the newest
 * history token for the same key within the repeat timeout, it takes over that token's Repeat
 * count, so quick re-presses accumulate a repeat number. Key-down also raises OnKeyDown after
 * enqueueing.
 */
using System;
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis.InputTokens;
using Tobii.Tech.NETCommon.Input.EventArguments;
using Tobii.Tech.NETCommon.Input.Keyboard;

namespace Tobii.Tech.NETCommon.Input.BackparsingEngine.Analysis
{
    public class KeyboardAnalyzer
        : AnalyzerBase
    {
        #region Fields

        /// <summary>
        /// True while a key is held and false after its release. A key absent from the map has
        /// never passed a key-down.
        /// </summary>
        private readonly Dictionary<VirtualKey, Boolean> _isKeyDownMap;
        private readonly IKeyboard _keyboard;
        private readonly IInputRequests _requests;
        private readonly IIgnoreInjectedKeysStrategy _ignoreInjectedKeysStrategy;
        /// <summary>
        /// In milliseconds, with a default of 350. A same-key token closer than this to the newest
        /// token is treated as a repeat.
        /// </summary>
        private readonly Int32 _repeatKeyTimeout;

        #endregion
        
        #region Events

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler<KeyEventArgs> OnKeyDown = (s, e) => { };

        #endregion
        
        #region Constructors

        public KeyboardAnalyzer(InputHistory inputHistory, IKeyboard keyboard, IInputRequests requests, IIgnoreInjectedKeysStrategy ignoreInjectedKeysStrategy, Int32 repeatKeyTimeout = 350)
            : base(inputHistory)
        {
            _keyboard = keyboard;
            _requests = requests;
            _ignoreInjectedKeysStrategy = ignoreInjectedKeysStrategy;
            _repeatKeyTimeout = repeatKeyTimeout;
            _keyboard.KeyDown += KeyboardOnKeyDown;
            _keyboard.KeyUp += KeyboardOnKeyUp;
            _isKeyDownMap = new Dictionary<VirtualKey, Boolean>();
        }

        #endregion

        #region Event Handlers
        
        private void KeyboardOnKeyUp(Object sender, KeyEventArgs keyEventArgs)
        {
            var key = keyEventArgs.Data.Key;

            // Injected keys are dropped only when the strategy agrees. Non-injected keys never
            // consult the strategy.
            if (keyEventArgs.Data.IsInjected && _ignoreInjectedKeysStrategy.ShouldIgnore(keyEventArgs.Data))
            {
                return;
            }

            // A release for a key already marked up is a duplicate and is dropped. A key never
            // seen pressed is not in the map and falls through.
            if (_isKeyDownMap.ContainsKey(key) && !_isKeyDownMap[key])
            {
                return;
            }

            var inputToken = new KeyboardInputToken(key, keyEventArgs.Data.ScanCode, ButtonState.Released, DateTime.UtcNow, _requests, keyEventArgs.Data.IsIsExtendedKey);

            // Repeat is carried over only for keys with a recorded down. An up for an unknown key
            // is enqueued with its default Repeat.
            if (_isKeyDownMap.ContainsKey(key))
            {
                _isKeyDownMap[key] = false;

                var newestInputToken = InputHistory.NewestInputToken as KeyboardInputToken;
                if (newestInputToken != null && newestInputToken.Button == key)
                {
                    // Example: a press at t, then this release at t+100 ms with a 350 ms timeout
                    // gives 100 < 350, so the release copies the press's Repeat.
                    if ((inputToken.Timestamp - newestInputToken.Timestamp).TotalMilliseconds < _repeatKeyTimeout)
                    {
                        //The touch has been repeated insted of a new touch
                        inputToken.Repeat = newestInputToken.Repeat;
                    }
                }
            }

            InputHistory.EnqueueInputToken(inputToken);

        }
        
        private void KeyboardOnKeyDown(Object sender, KeyEventArgs keyEventArgs)
        {
            var key = keyEventArgs.Data.Key;

            if (keyEventArgs.Data.IsInjected && _ignoreInjectedKeysStrategy.ShouldIgnore(keyEventArgs.Data))
            {
                return;
            }

            // Auto-repeat sends further downs while the key is held. Only the first down after a
            // release gets through.
            if (_isKeyDownMap.ContainsKey(key) && _isKeyDownMap[key])
            {
                return;
            }

            _isKeyDownMap[key] = true;

            var inputToken = new KeyboardInputToken(key, keyEventArgs.Data.ScanCode, ButtonState.Pressed, DateTime.UtcNow, _requests, keyEventArgs.Data.IsIsExtendedKey);

           var newestInputToken = InputHistory.NewestInputToken as KeyboardInputToken;
            if (newestInputToken != null && newestInputToken.Button == key)
            {
                // Example: a press with Repeat 0, its release at +80 ms copying 0, then a press at
                // +150 ms, which is 70 ms after the release, gives Repeat 1. Any other token in
                // between breaks the chain.
                if ((inputToken.Timestamp - newestInputToken.Timestamp).TotalMilliseconds < _repeatKeyTimeout)
                {
                    //The touch has been repeated insted of a new touch
                    inputToken.Repeat = newestInputToken.Repeat + 1;
                }
            }

            InputHistory.EnqueueInputToken(inputToken);
            // Raised with the original event args, and only for presses that passed both filters.
            OnKeyDown(sender, keyEventArgs);
        }
        
        protected override void DisposeManagedResources()
        {
            base.DisposeManagedResources();
            // Both handlers must be removed, or the keyboard would keep feeding a disposed
            // analyzer.
            _keyboard.KeyDown -= KeyboardOnKeyDown;
            _keyboard.KeyUp -= KeyboardOnKeyUp;
        }
        #endregion
    }
}
