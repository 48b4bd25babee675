/*
 * Trace listener that collects System.Diagnostics trace output and raises one Trace event for each
 * WriteLine, joining any header stored by Write to the line. Lines that begin with the
 * executable's name are rewritten to a "Level:text" form, with the name and the middle field
 * dropped, which is the form CompositeLogger parses.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Briteza.Bundle.Models.Logging;

public class TraceEventArgs : EventArgs
{
    public TraceEventArgs(string log)
    {
        Log = log;
    }

    public string Log { get; }
}

public class TraceListener : System.Diagnostics.TraceListener
{
    public static string InformationHeader { get; } = "Information:";
    public static string WarningHeader { get; } = "Warning:";
    public static string ErrorHeader { get; } = "Error:";

    public TraceListener()
    {
        try
        {
            // The file name of the first command-line argument, the program's own path; it stays
            // null if reading it throws.
            _appName = Path.GetFileName(Environment.GetCommandLineArgs()[0]);
        }
        catch (Exception)
        {
            // ignore
        }

        // Registering in the global listener collection is what makes Trace calls anywhere in the
        // process reach this instance, until Dispose removes it.
        System.Diagnostics.Trace.Listeners.Add(this);
    }

    public event EventHandler<TraceEventArgs>? Trace;

    public override void Write(string? message)
    {
        // A second Write before WriteLine replaces the first header rather than adding to it.
        _logHeader = message;
    }

    public override void WriteLine(string? message)
    {
        Trace?.Invoke(this, new TraceEventArgs(FormatMessage(_logHeader + message)));
        _logHeader = null;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        System.Diagnostics.Trace.Listeners.Remove(this);
    }

    /// <summary>
    /// For example: "Information: ", "Warning: ", "Error: "
    /// </summary>
    private static string GetLevelHeader(string level)
    {
        if (level.StartsWith("Info", StringComparison.OrdinalIgnoreCase))
        {
            return InformationHeader;
        }

        if (level.StartsWith("Warn", StringComparison.OrdinalIgnoreCase))
        {
            return WarningHeader;
        }

        if (level.StartsWith("Error", StringComparison.OrdinalIgnoreCase))
        {
            return ErrorHeader;
        }

        // Other levels keep their own name, so "Verbose" gives "Verbose:".
        return $"{level}:";
    }

    /// <summary>
    /// For example:
    /// "DevTech.ExampleApp Error: Cannot load platform TypeConverter for 'System.Windows.Controls:Image'"
    /// to
    /// "Error: Cannot load platform TypeConverter for '....'"
    /// </summary>
    private string? FormatMessage(string? message)
    {
        if (string.IsNullOrWhiteSpace(message))
        {
            return message;
        }

        // Check for DevTech.ExampleApp
        if (message.StartsWith(_appName, StringComparison.OrdinalIgnoreCase))
        {
            // Remove DevTech.ExampleApp
            message = message.Substring(_appName.Length).Trim();

            // After removing DevTech.ExampleApp the message will have the format
            // [Information/Warning/Error]: Message
            // message.Split will split the message into three tokens
            var parameters = message.Split(':');
            if (parameters.Length >= 3)
            {
                var level = parameters[0].Trim();

                // For "Error: 0 : Disk full: C" the split gives "Error", " 0 ", " Disk full" and "
                // C"; the text is taken from where the third field starts through to the end, so
                // later colons survive and the result is "Error:Disk full: C".
                var startIndex = message.IndexOf(parameters[2], StringComparison.Ordinal);
                var restOfMessage = message.Substring(startIndex).Trim();
                return $"{GetLevelHeader(level)}{restOfMessage}";
            }
        }

        return message;
    }

    private readonly string? _appName;
    private string? _logHeader;
}
