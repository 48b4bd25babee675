/*
 * Writes plain messages to the console through Log, which is not part of ILogger. The four ILogger
 * level methods have empty bodies. LoggingService hands out this type whenever no provider has
 * been set.
 */
using System;

namespace Tobii.Experience.Logging.Abstractions
{
    public sealed class DebugLogger : ILogger
    {
        public void Log(string message)
        {
            Console.WriteLine(message);
        }

        public void LogDebug(string message, Exception e = null, Type logWrapperType = null)
        {
            
        }

        public void LogInfo(string message, Exception e = null, Type logWrapperType = null)
        {
            
        }

        public void LogWarning(string message, Exception e = null, Type logWrapperType = null)
        {
            
        }

        public void LogError(string message, Exception e = null, Type logWrapperType = null)
        {
            
        }
    }
}
