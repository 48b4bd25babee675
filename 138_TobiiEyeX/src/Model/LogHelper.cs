/*
 * Writes log entries to the console, combining level, scope and message into one line.
 */
using System;
using System.Collections.Concurrent;
using System.Windows.Threading;

namespace Tobii.EyeX.Model
{
    public static class LogHelper
    {
        /// <summary>
        /// A null scope or message prints as an empty field in the output line.
        /// </summary>
        public static void LogFromContext(Client.LogLevel level, string scope, string message)
        {
            // Temporary console logging
            Console.WriteLine("TEMP LOG: {0}: {1} - {2}", level, scope, message);
        }
    }
}
