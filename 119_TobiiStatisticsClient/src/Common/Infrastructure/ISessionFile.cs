using System;
using System.Collections.Generic;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// Interface for dealing with evolving session files
    /// </summary>
    public interface ISessionFile : IDisposable
    {
        /// <summary>
        /// Header information for this session
        /// </summary>
        ISessionHeader Header { get; }

        /// <summary>
        /// Get all entries of this session
        /// </summary>
        IList<Entry> Entries();

        /// <summary>
        /// Get the JSON form of this session
        /// </summary>
        string JSON { get; }
    }
}
