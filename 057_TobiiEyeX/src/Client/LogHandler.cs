using System;
using Tobii.Interaction.Client;

namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Represents a callback for logging when signaling information
    /// </summary>
    /// <param name="level">Log level</param>
    /// <param name="scope">Log scope</param>
    /// <param name="message">Log message</param>
    public delegate void LogHandler(LogLevel level, String scope, String message);
}
