/*
 * Keeps log lines in memory instead of writing them anywhere. Each level method formats one line
 * with a level prefix and adds it to both the combined messages list and its own level list. This
 * lets counts and contents be checked per level or in call order. Exceptions and wrapper types are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Experience.Logging
{
    public sealed class StoringLogger : ILogger
    {
        private readonly List<string> debug = new();
        private readonly List<string> info = new();
        private readonly List<string> warnings = new();
        private readonly List<string> errors = new();
        /// <summary>
        /// Gets every level line, plus raw lines from Log, which have no prefix and go into no
        /// level list.
        /// </summary>
        private List<string> messages = new();

        public void ClearDebug()
        {
            debug.Clear();
        }

        public void ClearInfo()
        {
            info.Clear();
        }

        public void ClearWarnings()
        {
            warnings.Clear();
        }

        public void ClearErrors()
        {
            errors.Clear();
        }

        public void ClearMessages()
        {
            messages.Clear();
        }

        /// <summary>
        /// Clears all five lists, so every count drops to zero and every Has property turns false.
        /// </summary>
        public void Clear()
        {
            ClearDebug();
            ClearInfo();
            ClearWarnings();
            ClearErrors();
            ClearMessages();
        }

        public void Log(string message)
        {
            messages.Add(message);
        }

        /// <inheritdoc />
        public void LogDebug(string message, Exception? e = null, Type? logWrapperType = null)
        {
            // Example: LogDebug("x") stores "DEBUG: x" in both messages and debug.
            var logMessage = string.Format(CultureInfo.InvariantCulture, "DEBUG: {0}", message);

            Log(logMessage);
            debug.Add(logMessage);
        }

        /// <inheritdoc />
        public void LogInfo(string message, Exception? e = null, Type? logWrapperType = null)
        {
            var logMessage = string.Format(CultureInfo.InvariantCulture, "INFO: {0}", message);

            Log(logMessage);
            info.Add(logMessage);
        }

        /// <inheritdoc />
        public void LogWarning(string message, Exception? e = null, Type? logWrapperType = null)
        {
            // The warning prefix is "Warning:" in mixed case, unlike the upper-case prefixes of
            // the other levels, so text matches must use it as written.
            var logMessage = string.Format(CultureInfo.InvariantCulture, "Warning: {0}", message);

            Log(logMessage);
            warnings.Add(logMessage);
        }

        /// <inheritdoc />
        public void LogError(string message, Exception? e = null, Type? logWrapperType = null)
        {
            var logMessage = string.Format(CultureInfo.InvariantCulture, "ERROR: {0}", message);

            Log(logMessage);
            errors.Add(logMessage);
        }

        /// <summary>
        /// Equals the four level counts plus direct Log calls, unless some lists were cleared on
        /// their own.
        /// </summary>
        public int MessageCount => messages.Count;

        public int DebugCount => debug.Count;

        public int InfoCount => info.Count;

        public int WarningCount => warnings.Count;

        public int ErrorCount => errors.Count;

        public bool HasMessages => messages.Any();

        public bool HasDebug => debug.Any();

        public bool HasInfo => info.Any();

        public bool HasWarnings => warnings.Any();

        public bool HasErrors => errors.Any();

        /// <summary>
        /// AsReadOnly gives a live view, so a reference taken earlier shows later logging and
        /// clearing.
        /// </summary>
        public IReadOnlyList<string> Messages => messages.AsReadOnly();

        public IReadOnlyList<string> Debug => debug.AsReadOnly();

        public IReadOnlyList<string> Info => info.AsReadOnly();

        public IReadOnlyList<string> Warnings => warnings.AsReadOnly();

        public IReadOnlyList<string> Errors => errors.AsReadOnly();
    }
}
