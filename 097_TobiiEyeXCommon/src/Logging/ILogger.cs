/*
 * Logging contract with one method per severity; each takes an optional wrapper type that defaults
 * to null.
 */
using System;

namespace Tobii.EyeX.Common.Logging
{
    public interface ILogger
    {
        void LogDebug(string message, Type logWrapperType = null);
        void LogInfo(string message, Type logWrapperType = null);
        void LogWarning(string message, Type logWrapperType = null);
        void LogError(string message, Type logWrapperType = null);

        /// <summary>
        /// Error overload that also carries the exception.
        /// </summary>
        void LogError(string message, Exception e, Type logWrapperType = null);
    }
}
