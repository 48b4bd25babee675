/*
 * Gives every caller the same StoringLogger, created on the first request, so all logged output
 * lands in one store regardless of type or name.
 */
using System;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Experience.Logging
{
    /// <summary>
    /// Stores all logs and warnings within this instance. 
    /// </summary>
    public sealed class StoringLoggerFactory : ILoggerProvider
    {
        private ILogger _sharedLogger;

        public ILogger GetLogger(Type type)
        {
            return GetOrCreateLogger();
        }

        public ILogger GetLogger(string name)
        {
            return GetOrCreateLogger();
        }

        public StoringLogger GetStoringLoggerInstance()
        {
            // The as-cast never yields null, because the private shared logger is only ever
            // assigned a StoringLogger.
            return GetOrCreateLogger() as StoringLogger;
        }

        public void SetLoggingLevelDebug()
        {
        }

        public void SetLoggingLevelInfo()
        {
        }

        private ILogger GetOrCreateLogger()
        {
            return _sharedLogger ?? (_sharedLogger = new StoringLogger());
        }
    }
}
