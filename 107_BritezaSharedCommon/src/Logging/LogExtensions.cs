/*
 * Extension methods that prefix a log message with a type name and the calling member, then
 * forward it to the matching ILogger level. A null logger is skipped, so callers can log through
 * an optional logger without checking it first. Warn, Error and Fatal also pass an optional
 * exception through unchanged.
 */
using System;
using System.Runtime.CompilerServices;

namespace Briteza.Shared.Common.Logging;

public static class LogExtensions
{
    /// <summary>
    /// The compiler fills callerMemberName with the calling method or property name, so callers
    /// pass only type and message; passing it explicitly overrides that.
    /// </summary>
    public static void TraceCallerData(this ILogger logger, string type, string message = "",
        [CallerMemberName] string callerMemberName = "")
    {
        if (logger == null) return;

        // A blank or whitespace message yields just "Type.Member"; otherwise the message follows a
        // dash, so type "Camera" called from Start with "ready" gives "Camera.Start - ready".
        message = string.IsNullOrWhiteSpace(message)
            ? type + "." + callerMemberName
            : type + "." + callerMemberName + " - " + message;
        logger.Trace(message);
    }

    public static void DebugCallerData(this ILogger logger, string type, string message = "",
        [CallerMemberName] string callerMemberName = "")
    {
        if (logger == null) return;

        message = string.IsNullOrWhiteSpace(message)
            ? type + "." + callerMemberName
            : type + "." + callerMemberName + " - " + message;
        logger.Debug(message);
    }

    public static void InfoCallerData(this ILogger logger, string type, string message = "",
        [CallerMemberName] string callerMemberName = "")
    {
        if (logger == null) return;

        message = string.IsNullOrWhiteSpace(message)
            ? type + "." + callerMemberName
            : type + "." + callerMemberName + " - " + message;
        logger.Info(message);
    }

    public static void WarnCallerData(this ILogger logger, string type, string message = "", Exception ex = null,
        [CallerMemberName] string callerMemberName = "")
    {
        if (logger == null) return;

        message = string.IsNullOrWhiteSpace(message)
            ? type + "." + callerMemberName
            : type + "." + callerMemberName + " - " + message;
        // The composed text goes in as the message while callingMethod keeps its default, so the
        // caller name reaches the logger only inside the text.
        logger.Warn(message, ex);
    }

    public static void ErrorCallerData(this ILogger logger, string type, string message = "", Exception ex = null,
        [CallerMemberName] string callerMemberName = "")
    {
        if (logger == null) return;

        message = string.IsNullOrWhiteSpace(message)
            ? type + "." + callerMemberName
            : type + "." + callerMemberName + " - " + message;
        logger.Error(message, ex);
    }

    public static void FatalCallerData(this ILogger logger, string type, string message = "", Exception ex = null,
        [CallerMemberName] string callerMemberName = "")
    {
        if (logger == null) return;

        message = string.IsNullOrWhiteSpace(message)
            ? type + "." + callerMemberName
            : type + "." + callerMemberName + " - " + message;
        logger.Fatal(message, ex);
    }
}
