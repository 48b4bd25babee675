using System;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Service.Session
{
    /// <summary>
    /// Reports the active console session from the first subscription on, every few seconds,
    /// changed or not: SoftwareManager sets up on the first report of a session and ignores
    /// repeats, and a setup that could not be done yet is tried again on a later report.
    /// </summary>
    internal sealed class SessionWatcher : ISessionWatcher, IDisposable
    {
        private static readonly TimeSpan ReportInterval = TimeSpan.FromSeconds(5);
        private readonly Kernel32Facade _kernel32;
        private readonly ITimer _timer;
        private EventHandler<SessionId> _changed;
        private bool _reporting;

        public SessionWatcher(ITimerFactory timerFactory, Kernel32Facade kernel32)
        {
            _kernel32 = kernel32;
            _timer = timerFactory.Create(OnReport);
        }

        public SessionId SessionId => new SessionId { Id = _kernel32.WTSGetActiveConsoleSessionId() };

        public event EventHandler<SessionId> Changed
        {
            add
            {
                _changed += value;
                if (!_reporting)
                {
                    _reporting = true;
                    _timer.Change(TimeSpan.Zero, ReportInterval);
                }
            }
            remove
            {
                _changed -= value;
            }
        }

        private void OnReport(object state)
        {
            try
            {
                _changed?.Invoke(this, SessionId);
            }
            catch (Exception e)
            {
                // Reported again on the next tick.
                this.LogError("Failed to handle the session report", e);
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
