/*
 * Sends each log call on to a list of child loggers and also turns System.Diagnostics trace output
 * into log calls. The constructor creates a TraceListener, which registers itself with the global
 * trace listeners, and subscribes OnTrace, so anything written through Trace reaches every child
 * logger at its level. Child loggers and the listener are disposed together with this instance, so
 * the composite owns whatever is passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Briteza.Bundle.Models.Logging;

/// <summary>
/// Composite logger is a logger that is composed of one or many loggers.
/// </summary>
public class CompositeLogger : LoggerBase
{
    public CompositeLogger(params ILogger[] loggers)
    {
        // A null params array yields an empty list rather than a failure, and ToList copies the
        // array, so later changes to it do not affect this logger.
        _loggers = loggers?.ToList() ?? [];
        _traceListener = new TraceListener();
        _traceListener.Trace += OnTrace;
    }

    /// <summary>
    /// Add a new logger of the type <see cref="ILogger"/>.
    /// </summary>
    /// <param name="logger"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public void AddLogger(ILogger logger)
    {
        if (logger == null)
        {
            throw new ArgumentNullException(nameof(logger));
        }

        _loggers.Add(logger);
    }

    public override void Information(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null)
    {
        foreach (var logger in _loggers)
        {
            logger.Information(message, exception, callerFilePath, caller);
        }
    }

    public override void Warning(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null)
    {
        foreach (var logger in _loggers)
        {
            logger.Warning(message, exception, callerFilePath, caller);
        }
    }

    public override void Error(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null)
    {
        foreach (var logger in _loggers)
        {
            logger.Error(message, exception, callerFilePath, caller);
        }
    }

    protected override void Dispose(bool disposeManaged)
    {
        base.Dispose(disposeManaged);

        foreach (var logger in _loggers)
        {
            logger.Dispose();
        }

        _traceListener.Dispose();
    }

    private void OnTrace(object? sender, TraceEventArgs e)
    {
        var log = e.Log;
        if (string.IsNullOrWhiteSpace(log))
        {
            return;
        }

        // Headers are matched ignoring case and then stripped, so "Warning:Disk low" becomes
        // Warning("Disk low"); lines with any other header, such as "Verbose:", are dropped. The
        // calls here fill the caller arguments with this file and OnTrace, not with the code that
        // wrote the trace.
        if (log.StartsWith(TraceListener.InformationHeader, StringComparison.OrdinalIgnoreCase))
        {
            Information(log.Substring(TraceListener.InformationHeader.Length));
            return;
        }

        if (log.StartsWith(TraceListener.WarningHeader, StringComparison.OrdinalIgnoreCase))
        {
            Warning(log.Substring(TraceListener.WarningHeader.Length));
            return;
        }

        if (log.StartsWith(TraceListener.ErrorHeader, StringComparison.OrdinalIgnoreCase))
        {
            Error(log.Substring(TraceListener.ErrorHeader.Length));
        }
    }

    private readonly List<ILogger> _loggers;

    private readonly TraceListener _traceListener;
}
