/*
 * Hands out a new console logger on every request, ignoring the requested type or name.
 */
using System;

namespace Tobii.EyeX.Common.Logging
{
    public class ConsoleLoggerFactory : ILoggerProvider
    {
        public ILogger GetLogger(Type type)
        {
            return new ConsoleLogger();
        }

        public ILogger GetLogger(string name)
        {
            return new ConsoleLogger();
        }
    }
}
