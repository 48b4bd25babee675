/*
 * Builds one EulaHelper per session. The factory is constructed once with the file system, service
 * registry, process helper and environment. Each Create call pairs those shared dependencies with
 * a session id and a file watcher factory that are passed in per call.
 */
using Tobii.Tech.NETCommon.IO;

namespace Tobii.Service.EulaUtil
{
    internal class EulaHelperFactory : IEulaHelperFactory
    {
        private readonly IFileSystem _fileSystem;

        private readonly IServiceRegistry _serviceRegistry;

        private readonly IProcessHelperUtils _processHelper;

        private readonly IEnvironment _environment;

        public EulaHelperFactory(IFileSystem fileSystem, IServiceRegistry serviceRegistry, IProcessHelperUtils processHelper, IEnvironment environment)
        {
            _fileSystem = fileSystem;
            _serviceRegistry = serviceRegistry;
            _processHelper = processHelper;
            _environment = environment;
        }

        /// <summary>
        /// Returns a new helper on every call, even for the same session id; nothing is cached, and
        /// the dependencies from the constructor are shared by all helpers.
        /// </summary>
        public IEulaHelper Create(SessionId sessionId, IFileWatcherFactory fileWatcherFactory)
        {
            return new EulaHelper(sessionId, fileWatcherFactory, _fileSystem, _serviceRegistry, _processHelper, _environment);
        }
    }
}
