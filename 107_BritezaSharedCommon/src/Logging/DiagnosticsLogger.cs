/*
 * Sends log messages to System.Diagnostics tracing. Trace and Debug are dropped, while Info, Warn,
 * Error and Fatal reach the configured trace listeners.
 */
using System;
using System.Diagnostics;

namespace Briteza.Shared.Common.Logging;

public class DiagnosticsLogger : ILogger
{
    public void Trace(string message, string callingMethod = "")
    {
    }

    public void Debug(string message, string callingMethod = "")
    {
    }

    public void Info(string message, string callingMethod = "")
    {
        System.Diagnostics.Trace.TraceInformation(message);
    }

    public void Warn(string message, Exception exception = null, string callingMethod = "")
    {
        // Without an exception the text just gains "!", so "Disk low" becomes "Disk low!". With
        // one, the exception message and its full ToString output, stack trace included, follow on
        // a new line.
        message = exception == null ? message + "!" : $"{message} - Exception={exception.Message}!\n{exception}";
        System.Diagnostics.Trace.TraceWarning(message);
    }

    public void Error(string message, Exception exception = null, string callingMethod = "")
    {
        message = exception == null ? message + "!" : $"{message} - Exception={exception.Message}!\n{exception}";
        System.Diagnostics.Trace.TraceError(message);
    }

    public void Fatal(string message, Exception exception = null, string callingMethod = "")
    {
        message = exception == null ? message + "!" : $"{message} - Exception={exception.Message}!\n{exception}";
        // Fatal has no separate trace level, so it is written as an error, identical to Error.
        System.Diagnostics.Trace.TraceError(message);
    }
}
