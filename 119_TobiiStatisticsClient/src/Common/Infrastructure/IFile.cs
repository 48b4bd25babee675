/*
 * Abstracts one file, which need not exist, for metadata queries, lock checks, opening as a
 * stream, and deletion.
 */
using System;
using System.IO;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    ///     File abstraction
    /// </summary>
    public interface IFile
    {
        string Name { get; }

        string FullName { get; }

        bool Exists { get; }

        long Length { get; }

        DateTime LastWriteTimeUtc { get; }

        DateTime CreationTimeUtc { get; }

        bool IsFileLocked { get; }

        /// <summary>
        /// A call with no mode opens for overwrite, discarding existing content.
        /// </summary>
        Stream Open(OpenMode mode = OpenMode.Overwrite);

        void Delete();
    }
}
