/*
 * Abstracts building a per-session EULA helper from a session id and a file watcher factory.
 */
using Tobii.Tech.NETCommon.IO;

namespace Tobii.Service.EulaUtil
{
    internal interface IEulaHelperFactory
    {
        IEulaHelper Create(SessionId sessionId, IFileWatcherFactory fileWatcherFactory);
    }
}
