/*
 * Lets any object log with a call such as this.LogInfo("x"). The logger is picked by the object's
 * runtime type, and LogExtensions is passed on as the wrapper type.
 */
using System;

namespace Tobii.Experience.Logging.Abstractions
{
    public static class LogExtensions
    {
        private static readonly Type ThisDeclaringType = typeof(LogExtensions);

        /// <summary>
        /// A null self throws NullReferenceException at self.GetType(). For a Foo instance, the
        /// call becomes LoggingService.LogDebug(typeof(Foo), message, e, typeof(LogExtensions)).
        /// </summary>
        public static void LogDebug(this object self, string message, Exception e = null)
        {
            LoggingService.LogDebug(self.GetType(), message, e, ThisDeclaringType);
        }

        public static void LogInfo(this object self, string message, Exception e = null)
        {
            LoggingService.LogInfo(self.GetType(), message, e, ThisDeclaringType);
        }

        public static void LogWarning(this object self, string message, Exception e = null)
        {
            LoggingService.LogWarning(self.GetType(), message, e, ThisDeclaringType);
        }

        public static void LogError(this object self, string message, Exception e = null)
        {
            LoggingService.LogError(self.GetType(), message, e, ThisDeclaringType);
        }
    }
}
