/*
 * Logger that appends formatted entries to one file, which stays open for the logger's lifetime.
 * The constructor opens the file and creates its directory when needed; if that fails, the error
 * goes to the console and the logger stays usable but writes nothing. Each entry is flushed as it
 * is written, and Dispose flushes through to disk before closing.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using Briteza.Bundle.Utils.Extensions;

namespace Briteza.Bundle.Models.Logging;

public class FileLogger : LoggerBase
{
    public FileLogger(string logFilePath)
    {
        _logFilePath = logFilePath;
        EnsureCanWrite();
    }

    /// <summary>
    /// With the caller attributes here, calls made through FileLogger directly get file and
    /// member names, as calls through ILogger do.
    /// </summary>
    public override void Information(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null)
    {
        Write(FormatInformationLog(message, exception, callerFilePath, caller));
    }

    public override void Warning(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null)
    {
        Write(FormatWarningLog(message, exception, callerFilePath, caller));
    }

    public override void Error(
        string message,
        Exception? exception = null,
        [CallerFilePath] string? callerFilePath = null,
        [CallerMemberName] string? caller = null)
    {
        Write(FormatErrorLog(message, exception, callerFilePath, caller));
    }

    protected override void Dispose(bool disposeManaged)
    {
        base.Dispose(disposeManaged);

        try
        {
            // Flush(true) also asks the operating system to write its buffers to disk; any failure
            // here is swallowed, so disposal does not throw.
            _fileStream?.Flush(true);

            _fileStream?.Dispose();
        }
        catch (Exception)
        {
            // ignored
        }
    }

    private void EnsureCanWrite()
    {
        try
        {
            var directory = Path.GetDirectoryName(_logFilePath);
            // For a bare file name such as "app.log" the directory is empty; the CreateDirectory
            // extension returns false for it without creating anything, and the file then opens
            // relative to the current directory.
            if (!Directory.Exists(directory))
            {
                directory.CreateDirectory();
            }

            // Append adds new entries after any content of an older file. FileShare.Read lets
            // other readers open the log.
            _fileStream ??= File.Open(_logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
        }
        catch (Exception exception)
        {
            Console.WriteLine(exception);
        }
    }

    private void Write(string message)
    {
        try
        {
            if (_fileStream != null)
            {
                // GetBytes never emits the byte order mark, so entries are plain UTF-8 with no
                // preamble on each line.
                var encoding = new UTF8Encoding(true);
                var bytes = encoding.GetBytes(message + "\n");
                _fileStream.Write(bytes, 0, bytes.Length);
                _fileStream.Flush();
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    #region Private Properties

    private readonly string _logFilePath;
    private FileStream? _fileStream;

    #endregion
}
