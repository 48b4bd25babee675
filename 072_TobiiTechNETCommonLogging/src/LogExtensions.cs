using System;

namespace Tobii.Tech.NETCommon.Logging
{
    /// <summary>
    /// Class for extension methods.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The intent of this class is to make it easier to write loggable classes
    /// rather than clustering logging framework code into the base class.
    /// All classes can then inherit from a dead, simple base class instead of
    /// the kitchen sink - inheritance is great for specialization of concepts,
    /// not so much for orthogonal concerns.
    /// </para>
    /// </remarks>
    public static class LogExtensions
    {
        /// <summary>
        /// This type is passed as the wrapper type so log frameworks skip these frames when
        /// reporting the caller's location.
        /// </summary>
        private static readonly Type ThisDeclaringType = typeof(LogExtensions);

        public static void LogDebug(this object self, string message, Exception e = null)
        {
            // The logger category is the runtime type of self, not the declaring type; a null self
            // throws NullReferenceException.
            var type = self.GetType();
            LoggingService.LogDebug(type, message, e, ThisDeclaringType);
        }

        public static void LogInfo(this object self, string message, Exception e = null)
        {
            var type = self.GetType();
            LoggingService.LogInfo(type, message, e, ThisDeclaringType);
        }

        public static void LogWarning(this object self, string message, Exception e = null)
        {
            var type = self.GetType();
            LoggingService.LogWarning(type, message, e, ThisDeclaringType);
        }

        public static void LogError(this object self, string message, Exception e = null)
        {
            var type = self.GetType();
            LoggingService.LogError(type, message, e, ThisDeclaringType);
        }
    }
}
