using System;
using Briteza.Common.Logging;
using OverlaysLog = Briteza.Overlays.Core.Logging.ILog;

namespace Briteza.Phoenix.Overlay.Wpf.Logger;

///<summary>An Overlays logger.</summary>
public class OverlaysLogger : OverlaysLog
{
    ///<summary>The Phoenix logger.</summary>
    private readonly ILog _logger;

    ///<summary>Initializes an instance of the <see cref="OverlaysLogger"/> class.</summary>
    ///<param name="logger">The logger.</param>
    public OverlaysLogger(ILog logger)
    {
        _logger = logger;
    }

    ///<inheritdoc/>
    public void Debug(string message)
    {
        // Each level maps one-to-one onto the application logger.
        _logger.Debug(message);
    }

    ///<inheritdoc/>
    public void Error(string message, Exception ex = null)
    {
        // ex may be null when the caller gives no exception, and it is passed on as it is.
        _logger.Error(message, ex);
    }

    ///<inheritdoc/>
    public void Fatal(string message, Exception ex = null)
    {
        _logger.Fatal(message, ex);
    }

    ///<inheritdoc/>
    public void Info(string message)
    {
        _logger.Info(message);
    }

    ///<inheritdoc/>
    public void Trace(string message)
    {
        _logger.Trace(message);
    }

    ///<inheritdoc/>
    public void Warn(string message, Exception ex = null)
    {
        _logger.Warn(message, ex);
    }
}
