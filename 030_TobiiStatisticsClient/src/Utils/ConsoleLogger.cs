/*
 * Writes log messages to standard output as a colored level tag, then ": " and the message. A
 * minimum report level set at construction filters the messages. Each method prints only when the
 * configured level is not greater than its own level. With the default ALL, nothing is filtered
 * out.
 */
using System;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils
{
    public class ConsoleLogger : ILogger
    {
        private readonly LogLevel _reportLevel;

        /// <summary>
        /// The filter compares enum values, so it depends on LogLevel's numeric order.
        /// </summary>
        public ConsoleLogger(LogLevel reportLevel = LogLevel.ALL)
        {
            _reportLevel = reportLevel;
        }

        /// <summary>
        /// Saves and restores the console foreground color around the tag, so only the tag is
        /// colored and the message text keeps the caller's color.
        /// </summary>
        private void TagInColor(string s, ConsoleColor color)
        {
            ConsoleColor oldForegroundColor = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.Write(s);
            Console.ForegroundColor = oldForegroundColor;
        }

        public void Debug(string message)
        {
            if (_reportLevel > LogLevel.DEBUG)
                return;
            TagInColor("debug", ConsoleColor.Cyan);
            Console.Write(": ");
            Console.WriteLine(message);
        }

        public void Info(string message)
        {
            if (_reportLevel > LogLevel.INFO)
                return;
            TagInColor("info", ConsoleColor.Green);
            Console.Write(": ");
            Console.WriteLine(message);
        }

        public void Warning(string message)
        {
            if (_reportLevel > LogLevel.WARNING)
                return;
            TagInColor("warning", ConsoleColor.DarkRed);
            Console.Write(": ");
            Console.WriteLine(message);
        }

        public void Error(string message)
        {
            if (_reportLevel > LogLevel.ERROR)
                return;
            TagInColor("error", ConsoleColor.Red);
            Console.Write(": ");
            Console.WriteLine(message);
        }
    }
}
