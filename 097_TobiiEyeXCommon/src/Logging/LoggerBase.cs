/*
 * Base logger that turns each severity call into one line with a level prefix and passes it to the
 * abstract Log method. Subclasses implement only Log to pick the output and may override a level
 * method to change its format.
 */
using System;
using System.Globalization;

namespace Tobii.EyeX.Common.Logging
{
    public abstract class LoggerBase : ILogger
    {
        public abstract void Log(string message);

        public virtual void LogDebug(string message, Type logWrapperType = null)
        {
            // Invariant culture keeps the formatted line the same whatever the user's locale.
            Log(string.Format(CultureInfo.InvariantCulture, "DEBUG: {0}", message));
        }

        public virtual void LogInfo(string message, Type logWrapperType = null)
        {
            Log(string.Format(CultureInfo.InvariantCulture, "INFO: {0}", message));
        }

        public virtual void LogWarning(string message, Type logWrapperType = null)
        {
            Log(string.Format(CultureInfo.InvariantCulture, "Warning: {0}", message));
        }

        public virtual void LogError(string message, Type logWrapperType = null)
        {
            Log(string.Format(CultureInfo.InvariantCulture, "ERROR: {0}", message));
        }

        public virtual void LogError(string message, Exception e, Type logWrapperType = null)
        {
            // Message and exception go on separate lines, e.g. "ERROR: save failed", a newline,
            // then the exception's string form.
            Log(string.Format(CultureInfo.InvariantCulture, "ERROR: {0}{1}{2}", message, Environment.NewLine, e));
        }
    }
}
