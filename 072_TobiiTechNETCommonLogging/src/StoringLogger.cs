/*
 * Keeps log lines in memory so they can be read back later. Each level method formats a line with
 * a prefix, adds it to the shared messages list through Log, and also adds it to its own level
 * list. Messages therefore holds all lines in call order, and each level list holds a subset of
 * them. Exceptions and wrapper types passed in are ignored.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Tobii.Tech.NETCommon.Logging
{
    /// <summary>
    /// Keeps logging entries in memory and offers pulling them.
    /// Note that neither logging nor getting the list of entries is thread safe.
    /// Since logging and getting the list will usually happen on the same thread, we skipped writing a
    /// thread-save access mechanism for the moment. 
    /// </summary>
    public sealed class StoringLogger : ILogger
    {
        private readonly List<string> debug = new List<string>();
        private readonly List<string> info = new List<string>();
        private readonly List<string> warnings = new List<string>();
        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// Receives direct Log calls as well as every level line. Its count is the sum of the level
        /// counts plus the direct Log calls, unless one list is cleared on its own.
        /// </summary>
        private List<string> messages = new List<string>();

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
        /// Empties all five lists, so every count drops to zero and every Has flag becomes false at
        /// the same time.
        /// </summary>
        public void Clear()
        {
            ClearDebug();
            ClearInfo();
            ClearWarnings();
            ClearErrors();
            ClearMessages();
        }

        #region ILogger implementation

        public void Log(string message)
        {
            messages.Add(message);
        }

        public void LogDebug(string message, Exception e = null, Type logWrapperType = null)
        {
            // The invariant culture keeps the prefix formatting independent of the thread culture.
            // A null message gives just the prefix, "DEBUG: ".
            string logMessage = string.Format(CultureInfo.InvariantCulture, "DEBUG: {0}", message);
            Log(logMessage);
            debug.Add(logMessage);
        }

        public void LogInfo(string message, Exception e = null, Type logWrapperType = null)
        {
            string logMessage = string.Format(CultureInfo.InvariantCulture, "INFO: {0}", message);
            Log(logMessage);
            info.Add(logMessage);
        }

        public void LogWarning(string message, Exception e = null, Type logWrapperType = null)
        {
            // The prefix here is "Warning: " in mixed case, unlike the upper-case DEBUG, INFO and
            // ERROR, so code that matches lines must use this form.
            string logMessage = string.Format(CultureInfo.InvariantCulture, "Warning: {0}", message);
            Log(logMessage);
            warnings.Add(logMessage);
        }

        public void LogError(string message, Exception e = null, Type logWrapperType = null)
        {
            string logMessage = string.Format(CultureInfo.InvariantCulture, "ERROR: {0}", message);
            Log(logMessage);
            errors.Add(logMessage);
        }

        #endregion

        #region Getters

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
        /// AsReadOnly wraps the live list without copying it, so a view taken earlier also shows
        /// lines logged or cleared afterwards.
        /// </summary>
        public IReadOnlyList<string> Messages => messages.AsReadOnly();
        public IReadOnlyList<string> Debug => debug.AsReadOnly();
        public IReadOnlyList<string> Info => info.AsReadOnly();
        public IReadOnlyList<string> Warnings => warnings.AsReadOnly();
        public IReadOnlyList<string> Errors => errors.AsReadOnly();

        #endregion
    }
}
