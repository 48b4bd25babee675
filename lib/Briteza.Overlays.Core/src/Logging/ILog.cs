using System;

namespace Briteza.Overlays.Core.Logging
{
    /// <summary>
    /// Logger the overlay library writes to; the host adapts its own logger to it.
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
