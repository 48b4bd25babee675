/*
 * Discards every message at every level. Each method is virtual, so a subclass can override only
 * the levels it wants to capture and stay silent for the rest.
 */
using System;

namespace Briteza.Shared.Common.Logging;

public class DummyLogger : ILogger
{
    public virtual void Trace(string message, string callingMethod = "")
    {
    }

    public virtual void Debug(string message, string callingMethod = "")
    {
    }

    public virtual void Info(string message, string callingMethod = "")
    {
    }

    public virtual void Warn(string message, Exception exception = null, string callingMethod = "")
    {
    }

    public virtual void Error(string message, Exception exception = null, string callingMethod = "")
    {
    }

    public virtual void Fatal(string message, Exception exception = null, string callingMethod = "")
    {
    }
}
