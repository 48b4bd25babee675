/*
 * Raises `FocusedElementChanged` whenever UI Automation reports a focus change, and registers with
 * Automation only while someone is listening. The first subscriber causes a focus handler to be
 * registered through a dispatcher taken from the pool. Removing the last subscriber removes that
 * handler again. Both changes happen under one lock. The handler passes each event on with its
 * source as an `AutomationElementWrapper`.
 */
using System;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core.Utils.Threading;

namespace Tobii.EyeX.Interaction.Core.Input.Raw
{
    public class FocusChangesListener
    {
        private readonly IThreadDispatcher _threadDispatcher;

        /// <summary>
        /// Records whether the Automation handler is registered, so repeated adds do not register
        /// it twice.
        /// </summary>
        private bool _isSubscribed;

        private readonly object _focusedElementChangedLock = new object();

        public FocusChangesListener(IThreadDispatcherPool threadDispatcherPool) {
            // The dispatcher is requested with a null argument and then used for every register
            // and remove call.
            _threadDispatcher = threadDispatcherPool.GetDispatcher(null);
        }

        public event EventHandler<FocusChangedEventArgs> FocusedElementChanged
        {
            add {

                lock (_focusedElementChangedLock) {

                    FocusedElementChangedEvent += value;

                    if (!_isSubscribed) {
                        SubscribeToEvents();
                    }
                }

            }
            remove
            {

                lock (_focusedElementChangedLock) {

                    FocusedElementChangedEvent -= value;

                    // This runs only when the last handler has been removed.
                    if (FocusedElementChangedEvent == null) {
                        UnsubscribeFromEvents();
                    }
                }

            }
        }

        private event EventHandler<FocusChangedEventArgs> FocusedElementChangedEvent;

        private void SubscribeToEvents() {
            _isSubscribed = true;

            // `Invoke` runs the registration through the dispatcher while the caller still holds
            // `_focusedElementChangedLock`.
            _threadDispatcher.Invoke(() => {
                Automation.Automation.AddAutomationFocusChangedEventHandler(OnFocusChangedHandler);
            });
        }

        private void UnsubscribeFromEvents() {
            _isSubscribed = false;

            _threadDispatcher.Invoke(() => {
                // Any exception from removal is swallowed, so the remove accessor never throws
                // because of Automation.
                try {
                    Automation.Automation.RemoveAutomationFocusChangedEventHandler(OnFocusChangedHandler);
                }
                catch {
                }
            });
        }

        private void OnFocusChangedHandler(object src, AutomationFocusChangedEventArgs args) {

            // The `as` cast yields null when the source is not an `AutomationElementWrapper`, so
            // `FocusedElement` can be null.
            var sender = src as AutomationElementWrapper;

            // Raised outside the lock, on whichever thread calls this handler.
            FocusedElementChangedEvent?.Invoke(this, new FocusChangedEventArgs(sender));
        }

        public class FocusChangedEventArgs : EventArgs
        {
            public FocusChangedEventArgs(AutomationElementWrapper focusedElement) {
                FocusedElement = focusedElement;
            }

            public AutomationElementWrapper FocusedElement { get; private set; }
        }
    }
}
