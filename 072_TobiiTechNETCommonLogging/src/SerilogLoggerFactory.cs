using System;

namespace Tobii.Tech.NETCommon.Logging
{
    /// <summary>
    /// Provides a <see cref="ILogger"/> for AbstractTraceLogger logging to SerilogLogger logging.
    /// </summary>
    public class SerilogLoggerFactory : ILoggerProvider
    {
        public ILogger GetLogger(Type type)
        {
            return new SerilogLogger(type);
        }

        public ILogger GetLogger(string name)
        {
            return new SerilogLogger(name);
        }

        /// <summary>
        /// Left empty for Serilog: level changes have no effect with this provider.
        /// </summary>
        public void SetLoggingLevelDebug()
        {
        }

        public void SetLoggingLevelInfo()
        {
        }
    }
}
