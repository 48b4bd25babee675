using System.Collections.Generic;

namespace Tobii.Statistics.Client.Common.Infrastructure
{
    /// <summary>
    /// Folder and File return handles for names that may not exist yet; check Exists before
    /// reading.
    /// </summary>
    public interface IFolderStorage
    {
        /// <summary>
        /// Name of this folder
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Enumerate subfolders.
        /// </summary>
        ICollection<IFolderStorage> SubFolders { get; }

        /// <summary>
        /// Enumerate files.
        /// </summary>
        ICollection<IFile> Files { get; }

        /// <summary>
        /// Get a named subfolder. May or may not exist
        /// </summary>
        IFolderStorage Folder(string name);

        /// <summary>
        /// Get a subfile by filename. File does not need to exist.
        /// </summary>
        IFile File(string name);
    }
}
