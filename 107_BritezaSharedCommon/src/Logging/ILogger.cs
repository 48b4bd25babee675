using System;

namespace Briteza.Shared.Common.Logging;

/// <summary>
/// Log sink with one method per level; Warn and above can carry an exception.
/// </summary>
public interface ILogger
{
    void Trace(string message, string callingMethod = "");

    void Debug(string message, string callingMethod = "");

    void Info(string message, string callingMethod = "");

    void Warn(string message, Exception exception = null, string callingMethod = "");

    void Error(string message, Exception exception = null, string callingMethod = "");

    void Fatal(string message, Exception exception = null, string callingMethod = "");
}
