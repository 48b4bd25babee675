/*
 * Adapts a FileInfo to the IFile abstraction, so callers can query metadata, open streams by mode,
 * test for locks and delete. The path is fixed at construction. FileInfo caches attribute data
 * once it has been read, and no Refresh is called here. Open maps the three OpenMode values to
 * FileMode/FileAccess pairs. Whether the open succeeds or throws, Open then runs
 * Permissions.GrantAccess on the path.
 */
using System;
using System.IO;
using Tobii.Statistics.Client.Common.Infrastructure;
using Tobii.Statistics.Client.Shared.Utils.IO.Filesystem;

namespace Tobii.Statistics.Client.Utils.IO.Filesystem
{
    public class FileImplementation : IFile
    {
        private readonly FileInfo _fileInfo;

        public FileImplementation(string fn)
        {
            _fileInfo = new FileInfo(fn);
        }

        public string Name => _fileInfo.Name;
        public string FullName => _fileInfo.FullName;
        public bool Exists => _fileInfo.Exists;
        public long Length => _fileInfo.Length;
        public DateTime LastWriteTimeUtc => _fileInfo.LastWriteTimeUtc;
        public DateTime CreationTimeUtc => _fileInfo.CreationTimeUtc;

        /// <summary>
        /// Unlike the FileInfo extension, this property has no FileNotFoundException case. A
        /// missing file raises an IOException subclass, so it reports true.
        /// </summary>
        public bool IsFileLocked
        {
            get
            {
                try
                {
                    using (var stream = _fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                        stream.Equals(null);
                    }
                }
                catch (IOException)
                {
                    return true;
                }
                return false;
            }
        }

        public Stream Open(OpenMode mode = OpenMode.Overwrite)
        {
            try
            {
                switch (mode)
                {
                    case OpenMode.Read:
                        return _fileInfo.Open(FileMode.Open, FileAccess.Read);
                    case OpenMode.Overwrite:
                        // FileMode.Create creates the file, or truncates an existing one to zero
                        // length.
                        return _fileInfo.Open(FileMode.Create, FileAccess.ReadWrite);
                    case OpenMode.Append:
                        // FileMode.Append is only valid together with FileAccess.Write. It
                        // positions the stream at the end of the file.
                        return _fileInfo.Open(FileMode.Append, FileAccess.Write);
                    default:
                        throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
                }
            }
            finally
            {
                try
                {
                    Permissions.GrantAccess(_fileInfo.FullName);
                }
                catch (Exception)
                {
                }
            }
        }

        public void Delete()
        {
            _fileInfo.Delete();
        }
    }
}
