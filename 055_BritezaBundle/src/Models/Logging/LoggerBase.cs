/*
 * Base for loggers: declares the three level methods with caller attributes and supplies the
 * shared formatting that concrete loggers call before writing. Each entry is a single string built
 * from the UTC time, a level label, the caller and the message, with any exception appended on the
 * following lines.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using Briteza.Bundle.Utils;

namespace Briteza.Bundle.Models.Logging;

public abstract class LoggerBase : DisposableBase, ILogger
{
    public abstract void Information(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null);

    public abstract void Warning(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null);

    public abstract void Error(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null);

    protected static string FormatInformationLog(
        string message,
        Exception? exception,
        string? callerFilePath,
        string? caller)
    {
        return FormatLog("INFO", message, exception, callerFilePath, caller);
    }

    protected static string FormatWarningLog(
        string message,
        Exception? exception,
        string? callerFilePath,
        string? caller)
    {
        return FormatLog("WARN", message, exception, callerFilePath, caller);
    }

    protected static string FormatErrorLog(
        string message,
        Exception? exception,
        string? callerFilePath,
        string? caller)
    {
        return FormatLog("ERROR", message, exception, callerFilePath, caller);
    }

    protected static string FormatLog(
        string level,
        string message,
        Exception? exception,
        string? callerFilePath,
        string? caller)
    {
        // The result has the shape "<yyyy-MM-dd HH:mm:ss.ffff> WARN: Foo.Save() - text". A caller
        // path "C:\src\Foo.cs" is cut to "Foo", a null path leaves ".Save()", and an exception
        // adds a newline plus its ToString output, so one entry can span several lines.
        return $"<{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.ffff}> " +
               $"{level}: " +
               $"{Path.GetFileNameWithoutExtension(callerFilePath)}.{caller}() - " +
               $"{message}" +
               $"{(exception != null ? $"\n{exception}" : string.Empty)}";
    }
}
