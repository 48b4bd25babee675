using System;

namespace Briteza.Common.Logging
{
    /// <summary>
    /// Application logger, handed in by the program that hosts a library.
    /// </summary>
    public interface ILog
    {
        void Trace(string message);
        void Debug(string message);
        void Info(string message);
        void Warn(string message, Exception ex = null);
        void Error(string message, Exception ex = null);
        void Fatal(string message, Exception ex = null);
    }
}
