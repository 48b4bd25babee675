/*
 * Builds IFileWatcher instances for a path; FileWatcherFactory's two methods differ in running
 * Init.
 */
namespace Tobii.Tech.NETCommon.IO
{
    public interface IFileWatcherFactory
    {
        IFileWatcher Create(string path);
        IFileWatcher CreateEx(string path);
    }
}
