/*
 * Routes key events to subscribers. Send maps each KeyEvent value onto one of three events and
 * raises that event with the key wrapped in ValueEventArgs. The class keeps no state besides its
 * logger, so Send can be called in any order.
 */
using System;
using Briteza.Common.Logging;
using Briteza.Keyboard.Core.Model.Entities.Layout.Keys;
using Briteza.Keyboard.Core.Utilities.EventArgs;
using Briteza.Keyboard.Core.Utilities.Extensions;
using Briteza.Keyboard.Core.Utilities.Logging;

namespace Briteza.Keyboard.Core.Model.Business.KeyDispatcher
{
    internal class KeyEventDispatcher : IKeyEventDispatcher
    {
        private readonly ILog _logger;

        public KeyEventDispatcher(ILog logger)
        {
            // A missing logger stops construction at once instead of failing later, because both
            // the constructor and Send log through it.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger), "The logger must not be null!");
            _logger.TraceMethod(LogMessageCategories.Key, new Arguments(nameof(logger), logger));
        }

        public event EventHandler<ValueEventArgs<IKey>> KeyDown;

        public event EventHandler<ValueEventArgs<IKey>> KeyUp;

        public event EventHandler<ValueEventArgs<IKey>> KeyActivated;

        public void Send(IKey key, KeyEvent keyEvent)
        {
            _logger.TraceMethod(LogMessageCategories.Key, new Arguments(nameof(key), key, nameof(keyEvent), keyEvent));
            // At most one event is raised per call. An event with no subscribers is skipped by the
            // null-conditional invoke, and a KeyEvent value outside the three named ones raises
            // nothing.
            if (keyEvent == KeyEvent.Down)
            {
                KeyDown?.Invoke(this, new ValueEventArgs<IKey>(key));
            }
            else if (keyEvent == KeyEvent.Up)
            {
                KeyUp?.Invoke(this, new ValueEventArgs<IKey>(key));
            }
            else if (keyEvent == KeyEvent.Activated)
            {
                KeyActivated?.Invoke(this, new ValueEventArgs<IKey>(key));
            }
        }
    }
}
