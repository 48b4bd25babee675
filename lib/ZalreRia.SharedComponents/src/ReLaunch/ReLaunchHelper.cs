namespace ZalreRia.ReLaunch
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using ZalreRia.SharedComponents.Logging;

    /// <summary>
    /// Starts the running program again with its own command line, for a program that is about to
    /// end (after a crash or on a restart request).
    /// </summary>
    public static class ReLaunchHelper
    {
        /// <param name="message">Why the program is relaunched; written to the log.</param>
        public static void ReLaunch(string message)
        {
            Log.Info("Relaunching: " + message);

            var commandLine = Environment.GetCommandLineArgs();
            var arguments = string.Join(" ", commandLine.Skip(1).Select(Quote));
            Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, arguments) { UseShellExecute = false });
        }

        private static string Quote(string argument)
        {
            return argument.IndexOf(' ') >= 0 ? "\"" + argument + "\"" : argument;
        }
    }
}
