/*
 * Base for features with a run/halt lifecycle plus suspend and snooze flags. Run and Halt are
 * serialized by one semaphore held across the awaited OnRun or OnHalt, while a second semaphore
 * guards only the flag checks and is taken synchronously by Suspend, Resume and the snooze
 * handlers. Derived classes supply FeatureName and the OnRun and OnHalt bodies and may override
 * the snooze hooks.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Interaction.Foundation
{
    public abstract class RunnableBase : DisposableBase, IRunnable, ISnoozable
    {
        private readonly ISnoozeHandler _snoozeHandler;

        /// <summary>
        /// Without a handler no snooze events are subscribed and RequestSnooze does nothing.
        /// </summary>
        protected RunnableBase(ISnoozeHandler snoozeHandler = null)
        {
            if (snoozeHandler == null) return;
            _snoozeHandler = snoozeHandler;
            _snoozeHandler.SnoozeStarted += SnoozeStarted;
            _snoozeHandler.SnoozeEnded += SnoozeEnded;
        }

        /// <summary>
        /// Short lock for the IsRunning, IsSuspended and IsSnoozed checks; SemaphoreSlim is not
        /// reentrant, so code holding it must not call back into Suspend, Resume or the snooze
        /// handlers.
        /// </summary>
        private readonly SemaphoreSlim _stateLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Held across the whole Run or Halt, so OnRun and OnHalt never overlap each other.
        /// </summary>
        private readonly SemaphoreSlim _startStopLock = new SemaphoreSlim(1, 1);

        

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event EventHandler IsRunningChanged = delegate { };

        protected abstract string FeatureName { get; }

        public bool IsRunning { get; protected set; }
        
        public bool IsSuspended { get; protected set; }

        public bool IsSnoozed { get; private set; }

        public async Task Run()
        {
            await _startStopLock.WaitAsync();
            try
            {
                await _stateLock.WaitAsync();
                try
                {
                    // A second Run while running returns without calling OnRun or raising
                    // IsRunningChanged.
                    if (IsRunning)
                    {
                        return;
                    }

                    // The flag is set before OnRun starts, so snooze events arriving during
                    // startup already see the feature as running.
                    IsRunning = true;
                }
                finally
                {
                    _stateLock.Release();
                }

                this.LogInfo($"Running feature '{FeatureName}'");
                await OnRun();
                this.LogInfo($"Feature '{FeatureName}' running");
                IsRunningChanged(this, null);
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        public async Task Halt()
        {
            await _startStopLock.WaitAsync();
            try
            {
                await _stateLock.WaitAsync();
                try
                {
                    if (IsRunning == false)
                    {
                        return;
                    }

                    IsRunning = false;
                }
                finally
                {
                    _stateLock.Release();
                }

                this.LogInfo($"Halting feature '{FeatureName}'");
                await OnHalt();
                this.LogInfo($"Feature '{FeatureName}' halted");
                IsRunningChanged(this, null);
            }
            finally
            {
                _startStopLock.Release();
            }
        }

        public void Suspend()
        {
            _stateLock.Wait();
            try
            {
                // Suspend only flips the flag and logs; derived classes read IsSuspended to act on
                // it.
                if (IsRunning == false || IsSuspended)
                {
                    return;
                }

                IsSuspended = true;
                this.LogInfo($"Suspend feature '{FeatureName}'");
            }
            finally
            {
                _stateLock.Release();
            }
        }

        public void Resume()
        {
            _stateLock.Wait();
            try
            {
                // Resume does not check IsRunning, so it also clears a suspension left over from
                // before a Halt.
                if (IsSuspended == false)
                {
                    return;
                }

                IsSuspended = false;
                this.LogInfo($"Resume feature '{FeatureName}'");
            }
            finally
            {
                _stateLock.Release();
            }
        }

        protected abstract Task OnRun();

        protected abstract Task OnHalt();

        protected virtual void OnSnoozeStarted()
        {
        }

        protected virtual void OnSnoozeEnded()
        {
        }

        private void SnoozeStarted(object sender, EventArgs e)
        {
            _stateLock.Wait();
            try
            {
                // IsSnoozed is tracked even while halted, but the hook only runs when the feature
                // is running, and it runs under the state lock.
                if (IsSnoozed) return;
                IsSnoozed = true;
                if (IsRunning == false) return;
                OnSnoozeStarted();
            }
            finally
            {
                _stateLock.Release();
            }
        }

        private void SnoozeEnded(object sender, EventArgs e)
        {
            _stateLock.Wait();
            try
            {
                if (!IsSnoozed) return;
                IsSnoozed = false;
                if (IsRunning == false) return;
                OnSnoozeEnded();
            }
            finally
            {
                _stateLock.Release();
            }
        }

        public void RequestSnooze(SnoozeClientInfo snoozeClientInfo)
        {
            _snoozeHandler?.Snooze(snoozeClientInfo);
        }
    }
}
