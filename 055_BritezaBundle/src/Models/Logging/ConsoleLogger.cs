/*
 * Logger that writes each formatted entry as one line to standard output, using LoggerBase's level
 * formatting with the caller's file and member names. It holds no state of its own, so its three
 * methods differ only in the level label they produce.
 */
using System;
using System.Runtime.CompilerServices;

namespace Briteza.Bundle.Models.Logging;

public class ConsoleLogger : LoggerBase
{
    public override void Information(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null)
    {
        Console.WriteLine(FormatInformationLog(message, exception, callerFilePath, caller));
    }

    public override void Warning(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null)
    {
        Console.WriteLine(FormatWarningLog(message, exception, callerFilePath, caller));
    }

    public override void Error(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null)
    {
        Console.WriteLine(FormatErrorLog(message, exception, callerFilePath, caller));
    }
}
