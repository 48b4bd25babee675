/*
 * Holds the latest screen configuration snapshot and replaces it whenever the enumerator reports a
 * display change. A subclass must call Initialize to subscribe and take the first snapshot. Each
 * Invalidate call takes a ticket from _ticketCounter, so only the newest call may publish; older
 * enumerations are cancelled through the callback. A publish swaps the snapshot under _lock, then
 * builds and fires the subclass event. _callbackUpdateLock keeps swaps, Initialize and Dispose in
 * one order. Dispose sets the snapshot to null, which stops any later publish.
 */
using System;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.Tech.NETCommon.Threading;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Screen Manager base class
    /// </summary>
    public abstract class ScreenManagerBase<TEventArgs> : ICurrentScreenConfigurationProvider
        where TEventArgs : ScreenAndDisplayConfigurationEventArgs
    {
        private readonly IScreenEnumerator _screenEnumerator;
        private readonly ThrottledInvoker _throttledInvoker;

        /// <summary>
        /// This starts as an empty configuration until Initialize runs. Null means the manager has
        /// been disposed.
        /// </summary>
        private IScreenAndDisplayConfiguration _currentConfiguration;
        /// <summary>
        /// Each Invalidate call increments this. A snapshot is published only if no later call has
        /// incremented it since.
        /// </summary>
        private readonly AtomicLong _ticketCounter;

        /// <summary>
        /// Guards only _currentConfiguration, so readers of Current never wait for event handlers.
        /// </summary>
        private readonly object _lock;
        /// <summary>
        /// Serializes subscription, disposal, and the swap-and-fire sequence, so events are fired
        /// in the order the snapshots were swapped.
        /// </summary>
        private readonly object _callbackUpdateLock;

        protected abstract TEventArgs CreateEvent(IScreenAndDisplayConfiguration previous,
            IScreenAndDisplayConfiguration current);

        protected abstract void FireEvent(TEventArgs eventArgs);

        protected ScreenManagerBase()
            : this(new ScreenEnumeratorService(), null)
        {
        }

        protected ScreenManagerBase(IScreenEnumerator screenEnumerator, ITimerFactory timerFactory = null)
        {
            _screenEnumerator = screenEnumerator;
            _throttledInvoker = new ThrottledInvoker(timerFactory ?? new DefaultTimerFactory());
            _ticketCounter = new AtomicLong(0);
            _currentConfiguration = new ScreenAndDisplayConfiguration();
            _lock = new object();
            _callbackUpdateLock = new object();
        }

        /// <summary>
        /// The handler is attached before the first snapshot is taken, so a change during that
        /// enumeration still triggers an Invalidate. That Invalidate waits on _callbackUpdateLock
        /// until this assignment is done. This first snapshot is never cancelled, and its failure
        /// flag is ignored.
        /// </summary>
        protected void Initialize()
        {
            lock (_callbackUpdateLock)
            {
                _screenEnumerator.DisplaySettingsChanged += OnDisplaySettingsChanged;
                _currentConfiguration =
                    _screenEnumerator.CreateScreenConfigurationSnapshot(() => false, out _);
            }
        }

        /// <summary>
        /// Dispose can be called more than once: a second call finds the field null and returns.
        /// Both locks are taken in the same order as in Invalidate.
        /// </summary>
        public void Dispose()
        {
            lock (_callbackUpdateLock)
            {
                lock (_lock)
                {
                    if (_currentConfiguration == null)
                    {
                        return;
                    }

                    _screenEnumerator.DisplaySettingsChanged -= OnDisplaySettingsChanged;
                    _currentConfiguration = null;
                }
            }
        }

        public IScreenAndDisplayConfiguration Current
        {
            get
            {
                lock (_lock)
                {
                    return _currentConfiguration;
                }
            }
        }

        /// <summary>
        /// A change notified by the enumerator allows up to 10 retries if enumeration fails.
        /// </summary>
        private void OnDisplaySettingsChanged(object sender, EventArgs args)
        {
            Invalidate(10);
        }

        protected virtual void OnDisplaySettingsChanged(TEventArgs eventArgs)
        {
        }

        protected void Invalidate(int retryCount = 0)
        {
            // The cancel callback abandons the enumeration as soon as another Invalidate has taken
            // a newer ticket.
            var ticket = _ticketCounter.Increment();
            var updatedConfig =
                _screenEnumerator.CreateScreenConfigurationSnapshot(() => _ticketCounter.Get() != ticket, 
                    out bool failed);

            // Retry if failed
            if (failed && retryCount > 0)
            {
                // Schedules another attempt after one second with one fewer retry. Starting from
                // 10, Invalidate(10) can lead down to Invalidate(0), which does not retry, so
                // there are at most 10 further attempts.
                _throttledInvoker.Trigger(
                    () =>
                    {
                        Invalidate(--retryCount);
                    },
                    TimeSpan.FromMilliseconds(1000),
                    TriggerMethod.IgnoreIfAlreadyTriggered);
                return;
            }

            // A null snapshot leaves the current configuration and subscribers untouched.
            if (updatedConfig == null)
            {
                return;
            }

            // A newer configuration has replaced this invocation, no reason to continue
            if (_ticketCounter.Get() != ticket)
            {
                return;
            }

            // The ticket is checked again under the lock, because a newer call may have published
            // between the first check and acquiring the lock.
            lock (_callbackUpdateLock)
            {
                if (_ticketCounter.Get() != ticket)
                {
                    return;
                }

                IScreenAndDisplayConfiguration previous;
                lock (_lock)
                {
                    // The manager was disposed while this enumeration ran, so nothing is
                    // published.
                    if (_currentConfiguration == null)
                    {
                        return;
                    }

                    previous = _currentConfiguration;
                    _currentConfiguration = updatedConfig;
                }

                // The event is built and fired after _lock is released but while
                // _callbackUpdateLock is still held. Current stays readable during handlers, and a
                // second publish cannot overtake this one.
                var eventArgs = CreateEvent(previous, updatedConfig);
                OnDisplaySettingsChanged(eventArgs);
                FireEvent(eventArgs);
            }
        }
    }
}
