/*
 * Builds file watchers for a given path that all share the injected timer factory. The two
 * creation methods differ only in whether explicit timestamp comparison is turned on.
 */
using Tobii.Tech.NETCommon.IO;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Service
{
    /// <summary>
    /// Creates and returns a FileWatcher.
    /// </summary>
    internal sealed class FileWatcherFactory : IFileWatcherFactory
    {
        private readonly ITimerFactory _timerFactory;

        public FileWatcherFactory(ITimerFactory timerFactory)
        {
            _timerFactory = timerFactory;
        }

        public IFileWatcher Create(string path)
        {
            return new FileWatcher(new System.IO.FileInfo(path), _timerFactory, useExplicitTimestampComparison: false);
        }

        public IFileWatcher CreateEx(string path)
        {
            // Identical to Create except that explicit timestamp comparison is enabled.
            return new FileWatcher(new System.IO.FileInfo(path), _timerFactory, useExplicitTimestampComparison: true);
        }
    }
}
