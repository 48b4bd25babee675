using System;
using System.Runtime.CompilerServices;

namespace Briteza.Bundle.Models.Logging;

/// <summary>
/// A log sink; the caller's file and member are filled in by the compiler.
/// </summary>
public interface ILogger : IDisposable
{
    void Information(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null);

    void Warning(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null);

    void Error(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null);
}
