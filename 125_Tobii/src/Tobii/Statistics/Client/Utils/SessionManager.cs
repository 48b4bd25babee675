/*
 * Gives one session a fresh GUID when the instance is created and keeps the start time it was
 * given.
 */
using System;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Utils
{
    public class SessionManager : ISessionManager
    {
        public Guid SessionID { get; } = Guid.NewGuid();

        public SessionManager(DateTime startTime)
        {
            SessionStarted = startTime;
        }
        public DateTime SessionStarted { get; }
    }
}
