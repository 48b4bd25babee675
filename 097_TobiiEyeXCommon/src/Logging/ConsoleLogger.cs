/*
 * Writes each log message to the console, prefixed with the local time down to milliseconds.
 */
using System;

namespace Tobii.EyeX.Common.Logging
{
    public sealed class ConsoleLogger : DebugLogger
    {
        public override void Log(string message)
        {
            Console.WriteLine("{0}: {1}", DateTime.Now.ToString("hh:mm:ss:fff"), message);
        }
    }
}
