/*
 * Defines the file abstraction used for storage: metadata properties, a lock check, deletion, and
 * opening a stream in one of three modes.
 */
using System;
using System.IO;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
  public enum OpenMode
  {
    Read,
    Overwrite,
    Append
  }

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
    /// Callers that omit the mode get Overwrite, so reading or appending must be asked for
    /// explicitly.
    /// </summary>
    Stream Open(OpenMode mode = OpenMode.Overwrite);
    void Delete();
  }
}
