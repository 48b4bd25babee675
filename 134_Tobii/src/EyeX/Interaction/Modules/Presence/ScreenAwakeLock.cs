/*
 * Keeps the display and system from idling into sleep while presence reports the user there, and
 * lets them idle again 15 seconds after an absent report. OnRun reports the current IsPresent and
 * then follows IsPresentChanged. A present value sets DisplayRequired, SystemRequired and
 * EsContinuous together. An absent value starts _userLeaveDelayTimer, whose Elapsed handler sets
 * EsContinuous alone, and null only stops the timer. Every SetThreadExecutionState call is sent to
 * the WPF application's dispatcher thread, because the execution state belongs to the calling
 * thread and System.Timers raises Elapsed on a pool thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Timers;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Presence;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    // See http://msdn.microsoft.com/en-us/library/windows/desktop/aa373208(v=vs.85).aspx for more info

    public class ScreenAwakeLock : RunnableBase
    {
        private readonly Kernel32Facade _kernel32;
        private readonly IPresenceManager _presenceManager;
        private readonly Timer _userLeaveDelayTimer = new Timer();

        public ScreenAwakeLock(Kernel32Facade kernel32, IPresenceManager presenceManager)
        {
            _kernel32 = kernel32;
            _presenceManager = presenceManager;

            // An interval of 15 s is 15000 ms.
            _userLeaveDelayTimer.Interval = TimeSpan.FromSeconds(15).TotalMilliseconds;
            _userLeaveDelayTimer.Elapsed += UserLeaveDelayTimerOnElapsed;
        }

        protected override void OnRun()
        {
            ReportActivity(_presenceManager.IsPresent);
            _presenceManager.IsPresentChanged += OnIsPresentChanged;
        }

        protected override void OnHalt()
        {
            _presenceManager.IsPresentChanged -= OnIsPresentChanged;
            AllowDisplayTurnOff();
        }

        protected override void DisposeManagedResources()
        {
            // Halting first clears the display request, and only then is the timer detached and
            // disposed.
            OnHalt();

            _userLeaveDelayTimer.Elapsed -= UserLeaveDelayTimerOnElapsed;
            _userLeaveDelayTimer.Dispose();
        }

        private void OnIsPresentChanged(object sender, UserPresentEventArgs e)
        {
            ReportActivity(e.IsPresent);
        }

        private void ReportActivity(bool? isActive)
        {
            // Any new report stops a running countdown, so a return within 15 s keeps the display
            // request in place without a gap.
            _userLeaveDelayTimer.Stop();

            if (isActive.HasValue && isActive.Value)
            {
                ForbidDisplayTurnOff();
            }
            else if (isActive.HasValue)
            {
                // An absent report starts the countdown, while null leaves the current execution
                // state unchanged.
                _userLeaveDelayTimer.Start();
            }
        }

        private void ForbidDisplayTurnOff()
        {
            // Resets the computer's idle time
            var es = Kernel32Facade.ThreadExecutionState.DisplayRequired | Kernel32Facade.ThreadExecutionState.SystemRequired | Kernel32Facade.ThreadExecutionState.EsContinuous;
            SetThreadExecutionStateInternal(es);
        }

        private void AllowDisplayTurnOff()
        {
            // EsContinuous alone clears the display and system requirements set earlier by
            // ForbidDisplayTurnOff.
            SetThreadExecutionStateInternal(Kernel32Facade.ThreadExecutionState.EsContinuous);
        }

        private void UserLeaveDelayTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            AllowDisplayTurnOff();
        }

        private void SetThreadExecutionStateInternal(Kernel32Facade.ThreadExecutionState executionStateFlags)
        {
            // Without a WPF Application there is no dispatcher to marshal to, so the call is
            // skipped.
            if (System.Windows.Application.Current == null)
            {
                return;
            }

            if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            {
                // Re-enters on the dispatcher thread, so that setting and clearing the state
                // happen on the same thread.
                System.Windows.Application.Current.Dispatcher.Invoke(() => SetThreadExecutionStateInternal(executionStateFlags));
                return;
            }

            try
            {
                var oldState = _kernel32.SetThreadExecutionState(executionStateFlags);
                var error = Marshal.GetLastWin32Error();
                // A nonzero last Win32 error is only logged together with the previous state;
                // nothing is retried.
                if (error != 0)
                {
                    this.LogWarning(string.Format("Attempted to set thread execution state was set, but there was an error, previous state was: '{0}', error code: {1}", oldState, error));
                }
            }
            catch (Exception exception)
            {
                this.LogWarning("Failed to set thread execution state: " + exception);
            }
        }
    }
}
