/*
 * Builds FileWatcher instances for a path with the shared timer factory; Create runs Init
 * immediately, while CreateEx leaves Init for the caller to invoke.
 */
namespace Tobii.Tech.NETCommon.IO
{
    using System.IO;
    using Timing;

    public sealed class FileWatcherFactory : IFileWatcherFactory
    {
        private readonly ITimerFactory _timerFactory;

        public FileWatcherFactory(ITimerFactory timerFactory)
        {
            _timerFactory = timerFactory;
        }

        public IFileWatcher Create(string path) => new FileWatcher(new FileInfo(path), _timerFactory, false);
        public IFileWatcher CreateEx(string path) => new FileWatcher(new FileInfo(path), _timerFactory, true);
    }
}
