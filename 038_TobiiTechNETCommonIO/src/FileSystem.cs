namespace Tobii.Tech.NETCommon.IO
{
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// IFileSystem on the real disk, through System.IO.
    /// </summary>
    public class FileSystem : IFileSystem
    {
        /// <summary>
        /// Without a filter every file in the directory is listed; subdirectories are not searched.
        /// </summary>
        public IEnumerable<string> GetFilesInDirectory(string directory, string filter = null)
        {
            return Directory.GetFiles(directory, filter ?? "*");
        }

        public bool DirectoryExists(string path) => Directory.Exists(path);

        public bool FileExists(string path) => File.Exists(path);

        public FileStream GetFileStream(string path, FileMode mode, FileAccess fileAccess = FileAccess.ReadWrite)
        {
            return new FileStream(path, mode, fileAccess);
        }

        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);

        public string ReadAllText(string path) => File.ReadAllText(path);

        public void Delete(string path) => File.Delete(path);

        public void CreateDirectory(string path) => Directory.CreateDirectory(path);

        public void Copy(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);
    }
}
