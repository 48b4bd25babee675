/*
 * Abstracts file and directory operations behind one contract, so SystemConfigurationHelper
 * reaches the disk only through it and can be given another implementation without changing its
 * own code.
 */
namespace Tobii.Tech.NETCommon.IO
{
    using System.Collections.Generic;
    using System.IO;

    public interface IFileSystem
    {
        IEnumerable<string> GetFilesInDirectory(string directory, string filter = null);

        bool DirectoryExists(string path);

        bool FileExists(string path);

        FileStream GetFileStream(string path, FileMode mode, FileAccess fileAccess = FileAccess.ReadWrite);

        void WriteAllText(string path, string contents);

        string ReadAllText(string path);

        void Delete(string path);

        void CreateDirectory(string path);

        void Copy(string sourceFileName, string destFileName, bool overwrite);
    }
}
