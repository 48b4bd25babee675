using System;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    ///     Header for session file
    /// </summary>
    public interface ISessionHeader
    {
        /// <summary>
        ///     App name
        /// </summary>
        string App { get; }

        /// <summary>
        ///     Protocol version
        /// </summary>
        long Version { get; }

        /// <summary>
        /// High-level client id
        /// </summary>
        Guid ClientGuid { get; }

        /// <summary>
        ///     Machine guid
        /// </summary>
        Guid MachineGuid { get; }

        /// <summary>
        ///     Session guid
        /// </summary>
        Guid SessionGuid { get; }

        /// <summary>
        ///     The time when this session began
        /// </summary>
        DateTime StartTimeUTC { get; }

        /// <summary>
        ///     User's timezone (hopefully)
        /// </summary>
        int TimeZoneOffset { get; }

        /// <summary>
        ///     For this software, the number of the session task invocation. Is zero on first run, 1 on second run, etc.
        /// </summary>
        int SessionCount { get; }
    }
}
