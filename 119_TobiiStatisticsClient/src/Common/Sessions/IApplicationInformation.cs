using System;

namespace Tobii.Statistics.Client.Common.Sessions
{
    /// <summary>
    /// Identifies the application whose sessions are recorded, by name and version.
    /// </summary>
    public interface IApplicationInformation
    {
        /// <summary>
        ///     Name of application
        /// </summary>
        string Name { get; }

        /// <summary>
        ///     Product version number. Version numbers should change for each session, so if statistics are recorded on different
        ///     versions, this value should change.
        /// </summary>
        int Version { get; }
    }
}
