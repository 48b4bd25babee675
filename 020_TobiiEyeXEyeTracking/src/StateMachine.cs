/*
 * A generic state machine: producers request states with GotoState, and a single consumer thread
 * applies them in Run by calling the old state's exit action and then the new state's enter
 * action. Requests pass through PendingState and an auto-reset event, so requests made faster than
 * Run wakes are merged and only the latest is applied. LockState and UnlockState set CurrentState
 * directly, without running actions. Until the returned StateLock is unlocked, they also hold back
 * both GotoState and Run. Abort wakes and ends the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.EyeTracking
{
    internal abstract class StateMachine<T> : IDisposable
    {
        private class State
        {
            public State(Action onEnterAction, Action onExitAction)
            {
                OnEnter = onEnterAction;
                OnExit = onExitAction;
            }

            public Action OnEnter { get; private set; }
            public Action OnExit { get; private set; }
        }

        /// <summary>
        /// Handle returned by LockState. A failed lock has no event and LockSuccessful false, so
        /// Unlock on it does nothing. A successful lock can be unlocked only once, because Unlock
        /// clears LockSuccessful before releasing waiters.
        /// </summary>
        public class StateLock
        {
            private readonly ManualResetEvent _stateLockManualResetEvent;

            public StateLock(ManualResetEvent stateLockManualResetEvent, bool lockSuccessful)
            {
                LockSuccessful = lockSuccessful;
                _stateLockManualResetEvent = stateLockManualResetEvent;
            }

            public bool LockSuccessful { get; private set; }

            public void Unlock()
            {
                if (LockSuccessful)
                {
                    LockSuccessful = false;
                    _stateLockManualResetEvent.Set();
                    // The machine's handler clears IsStateLocked here. Calling Unlock directly
                    // therefore frees the machine just as UnlockState does, but leaves
                    // CurrentState unchanged.
                    Unlocked?.Invoke(this, EventArgs.Empty);
                }
            }

            public event EventHandler Unlocked;
        }

        public event EventHandler StateChanged;

        /// <summary>
        /// Auto-reset: each Set releases one wait in Run, and several Sets before that wait count
        /// as one.
        /// </summary>
        private AutoResetEvent _stateMachineEvent;
        /// <summary>
        /// Manual-reset: it is reset while a state lock is held and set on unlock or abort, which
        /// releases every waiting GotoState caller and Run at once.
        /// </summary>
        private ManualResetEvent _stateLockManualResetEvent;
        private bool _disposed;
        private bool _aborted;
        private readonly ConcurrentDictionary<T, State> _states = new ConcurrentDictionary<T, State>();
        private T _errorState;
        private bool _hasErrorState;
        /// <summary>
        /// Both this and the pending state hold default(T) until a transition or lock sets them, so
        /// StateTransitionIsValid overrides are first asked about transitions from that value.
        /// </summary>
        private T _currentState;
        private T _pendingState;

        /// <summary>
        /// Guards PendingState. GotoState holds it for its whole run, including while it waits for
        /// a state lock.
        /// </summary>
        protected readonly object StateTransitionLock = new object();
        private readonly object _stateLock = new object();

        protected StateMachine()
        {
            _stateMachineEvent = new AutoResetEvent(false);
            _stateLockManualResetEvent = new ManualResetEvent(false);
            _disposed = false;
        }

        protected T CurrentState
        {
            get => _currentState;
            private set
            {
                this.LogDebug($"CurrentState set to {value}, previous value was {_currentState}");
                _currentState = value;
            }
        }

        protected T PendingState
        {
            get => _pendingState;
            private set
            {
                this.LogDebug($"PendingState set to {value}, previous value was {_pendingState}");
                _pendingState = value;
            }
        }

        protected void AddState(T stateKey, Action enterAction, Action exitAction)
        {
            _states[stateKey] = new State(enterAction, exitAction);
        }

        protected void AddState(T stateKey, Action enterAction = null)
        {
            AddState(stateKey, enterAction, null);
        }

        protected void AddErrorState(T stateKey)
        {
            AddErrorState(stateKey, null, null);
        }

        /// <summary>
        /// Only the first error state registered counts; later calls return without adding their
        /// state at all.
        /// </summary>
        protected void AddErrorState(T stateKey, Action onEnterErrorState, Action onExitErrorState)
        {
            if (_hasErrorState)
            {
                return;
            }

            _states[stateKey] = new State(onEnterErrorState, onExitErrorState);
            _errorState = stateKey;
            _hasErrorState = true;
        }

        /// <summary>
        /// Override to reject transitions. GotoState asks twice, once from the pending state and
        /// once from the current state, and ignores the request if either answer is no.
        /// </summary>
        protected virtual bool StateTransitionIsValid(T from, T to)
        {
            return true;
        }

        protected void GotoState(T state)
        {
            lock (StateTransitionLock)
            {
                // While a state lock is held, the caller blocks here still holding
                // StateTransitionLock, so other GotoState calls queue behind it.
                if (IsStateLocked)
                {
                    this.LogDebug("State transition is not allowed as it is locked, wait until unlocked");
                    _stateLockManualResetEvent.WaitOne();
                }

                if (!StateTransitionIsValid(PendingState, state))
                {
                    this.LogDebug($"Ignore state transition from pending state {PendingState} to {state} as not valid");
                    return;
                }

                if (!StateTransitionIsValid(CurrentState, state))
                {
                    this.LogDebug($"Ignore requested state transition from current state {CurrentState} to {state} as not valid");
                    return;
                }

                PendingState = state;
                // Example: GotoState(A) then GotoState(B) before Run wakes leaves PendingState B
                // and a single signal, so Run enters B and never enters A.
                _stateMachineEvent.Set();
                this.LogInfo($"Next pending state is ({PendingState})");
            }
        }
 
        /// <summary>
        /// Sets CurrentState at once and raises StateChanged, skipping exit and enter actions. If a
        /// lock is already held, it returns a failed StateLock and changes nothing.
        /// </summary>
        protected StateLock LockState(T state)
        {
            lock (_stateLock)
            {
                if (IsStateLocked)
                {
                    return new StateLock(null, false);
                }

                this.LogInfo($"Setting CurrentState: {state} was {CurrentState} ");

                CurrentState = state;
                OnStateChanged();

                IsStateLocked = true;
                _stateLockManualResetEvent.Reset();

                var stateLock = new StateLock(_stateLockManualResetEvent, true);
                stateLock.Unlocked += StateLock_Unlocked;
                
                return stateLock;
            }
        }

        /// <summary>
        /// Sets the state to be in after the lock, again without actions, and then releases the
        /// lock; does nothing when no lock is held.
        /// </summary>
        protected void UnlockState(StateLock stateLock, T state)
        {
            lock (_stateLock)
            {
                if (!IsStateLocked)
                {
                    return;
                }

                this.LogInfo($"Setting CurrentState: {state} -> {CurrentState} ");

                CurrentState = state;
                OnStateChanged();

                // Unlock raises Unlocked, whose handler takes _stateLock again on this same
                // thread; Monitor locks are reentrant, so this does not deadlock.
                stateLock.Unlock();
            }
        }

        private void StateLock_Unlocked(object sender, EventArgs e)
        {
            lock (_stateLock)
            {
                var stateLock = sender as StateLock;
                stateLock.Unlocked -= StateLock_Unlocked;
                IsStateLocked = false;
            }
        }

        protected bool IsStateLocked { get; private set; }

        protected void OnStateChanged()
        {
            StateChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The consuming loop: runs on the calling thread until Abort. Each wake-up leaves the
        /// current state and enters the pending one (entering the same state again runs its actions
        /// again). An action that throws sends the machine to the error state, if there is one.
        /// </summary>
        public void Run()
        {
            while (!_aborted && !_disposed)
            {
                _stateMachineEvent.WaitOne();
                // A lock taken after GotoState signalled makes Run wait here, until unlock or
                // abort, before it reads the pending state.
                if (IsStateLocked)
                {
                    _stateLockManualResetEvent.WaitOne();
                }

                if (_aborted || _disposed)
                {
                    return;
                }

                T nextState;
                lock (StateTransitionLock)
                {
                    nextState = PendingState;
                }

                try
                {
                    MakeTransition(nextState);
                }
                catch (Exception e)
                {
                    this.LogError($"Transition to state {nextState} failed", e);
                    // If the exit action threw, CurrentState is still the old state, so the error
                    // transition runs that state's exit action again. If the enter action threw,
                    // the new state is already current, and its exit action runs. An exception
                    // from the error transition itself is not caught and leaves Run.
                    if (_hasErrorState)
                    {
                        lock (StateTransitionLock)
                        {
                            PendingState = _errorState;
                        }
                        MakeTransition(_errorState);
                    }
                }
            }
        }

        /// <summary>
        /// A state that was never added has no actions, but transitions to or from it still change
        /// CurrentState and raise StateChanged.
        /// </summary>
        private void MakeTransition(T state)
        {
            State from;
            if (_states.TryGetValue(CurrentState, out from))
            {
                from.OnExit?.Invoke();
            }

            lock (_stateLock)
            {
                this.LogInfo($"Setting CurrentState: {state} was {CurrentState} ");
                CurrentState = state;
                OnStateChanged();
            }

            State to;
            if (_states.TryGetValue(state, out to))
            {
                to.OnEnter?.Invoke();
            }
        }

        /// <summary>
        /// The flag is set before signalling, so the woken Run sees it and returns. Setting the
        /// lock event also releases blocked GotoState callers and Run.
        /// </summary>
        public void Abort()
        {
            _aborted = true;
            this.LogInfo("Statemachine abort set");
            _stateMachineEvent.Set();

            lock (_stateLock)
            {
                _stateLockManualResetEvent.Set();
            }
        }

        /// <summary>
        /// Frees any used resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees any used resources.
        /// </summary>
        /// <param name="disposing">Set to true if called from Dispose, otherwise set to false.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed && disposing)
            {
                if (_stateMachineEvent != null)
                {
                    _stateMachineEvent.Dispose();
                    _stateMachineEvent = null;
                }

                if (_stateLockManualResetEvent != null)
                {
                    lock (_stateLock)
                    {
                        _stateLockManualResetEvent.Dispose();
                        _stateMachineEvent = null;
                    }
                }
            }

            _disposed = true;
        }

    }
}
