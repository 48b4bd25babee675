/*
 * Tracks whether the user session is locked and whether it is still active, using
 * SystemEvents.SessionSwitch and SessionEnding. Change events are raised only when a value really
 * changes. The watcher starts as unlocked and active. Dispose detaches from the static
 * SystemEvents handlers, which otherwise keep a reference to this instance.
 */
using System;
using Microsoft.Win32;
using Tobii.Experience.Streaming.Domain.Windows;

namespace Tobii.Experience.Streaming.WindowsAdapter.UserSession
{
    public sealed class SessionWatcher : ISessionWatcher
    {
        public event EventHandler<bool> SessionIsLockedChanged;
        public event EventHandler<bool> SessionIsActiveChanged;
        public event EventHandler SessionEnding;

        private bool _sessionIsLocked;
        private bool _hasActiveSession;

        public bool SessionIsLocked
        {
            get => _sessionIsLocked;
            private set
            {
                if (_sessionIsLocked == value)
                {
                    return;
                }

                // Unlocking marks the session active first, so SessionIsActiveChanged fires before
                // SessionIsLockedChanged.
                if (!value)
                {
                    SessionIsActive = true;
                }
                
                _sessionIsLocked = value;
                SessionIsLockedChanged?.Invoke(this, value);
            }
        }

        public bool SessionIsActive
        {
            get => _hasActiveSession;
            private set
            {
                if (_hasActiveSession == value)
                {
                    return;
                }
                _hasActiveSession = value;
                SessionIsActiveChanged?.Invoke(this, value);
            }
        }

        public SessionWatcher()
        {
            _sessionIsLocked = false;
            _hasActiveSession = true;
            SystemEvents.SessionSwitch += OnSessionSwitch;
            SystemEvents.SessionEnding += OnSessionEnding;
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Any switch reason other than SessionLock, such as unlock or remote connect, counts
            // as unlocked.
            SessionIsLocked = e.Reason == SessionSwitchReason.SessionLock;
        }

        private void OnSessionEnding(object sender, SessionEndingEventArgs e)
        {
            // Active is cleared before SessionEnding is raised, so handlers already see
            // SessionIsActive as false.
            SessionIsActive = false;
            SessionEnding?.Invoke(this, null);
        }
        
        public void Dispose()
        {
            SystemEvents.SessionSwitch -= OnSessionSwitch;
            SystemEvents.SessionEnding -= OnSessionEnding;
        }
    }
}
