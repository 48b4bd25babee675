using System;

namespace Tobii.Statistics.Client.Common.Sessions
{
    /// <summary>
    /// Interface for a class that exposes the current session.
    /// </summary>
    public interface ISessionManager
    {
        /// <summary>
        /// The guid of the current session
        /// </summary>
        Guid SessionID { get; }

        /// <summary>
        /// The time when this session began
        /// </summary>
        DateTime SessionStarted { get; }
    }
}
