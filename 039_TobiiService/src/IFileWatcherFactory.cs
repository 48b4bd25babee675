using Tobii.Tech.NETCommon.IO;

namespace Tobii.Service
{
    /// <summary>
    /// Creates and returns a FileWatcher.
    /// </summary>
    internal interface IFileWatcherFactory
    {
        IFileWatcher Create(string path);

        /// <summary>
        /// Same as Create, but the watcher uses explicit timestamp comparison.
        /// </summary>
        IFileWatcher CreateEx(string path);
    }
}
