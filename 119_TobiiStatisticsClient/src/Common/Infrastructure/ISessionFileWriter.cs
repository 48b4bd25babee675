using System;
using System.IO;
using Tobii.Statistics.Client.Common.Sessions;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// Write sessions to a session file
    /// </summary>
    public interface ISessionFileWriter : IDisposable
    {
        /// <summary>
        /// Initialize the session file with its header. Needs to be done first.
        /// </summary>
        /// <param name="header">The header</param>
        void Initialize(ISessionHeader header);

        /// <summary>
        /// Write an entry session file
        /// </summary>
        /// <param name="entry">The entry</param>
        void Write(Entry entry);

        /// <summary>
        /// Whether or not to flush changes to disk immediately (by FileStream.Flush(true), for example).
        /// Only controls file data, file metadata is usually flushed immediately
        /// </summary>
        bool Flush { get; set; }
    }
}
