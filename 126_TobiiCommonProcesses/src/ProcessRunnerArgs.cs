using System;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.Tech.NETCommon.Processes
{
    /// <summary>
    /// What a ProcessRunner keeps running: the command line comes from GetCommandLine on each start
    /// (null when the program cannot be found), and the predicates get the active session id.
    /// </summary>
    public class ProcessRunnerArgs
    {
        public ProcessRunnerArgs(string name, string processName, Func<string> getCommandLine)
        {
            Name = name;
            ProcessName = processName;
            GetCommandLine = getCommandLine;
        }

        public ProcessRunnerArgs(string name, string processName, Func<string> getCommandLine, ILogger logger)
            : this(name, processName, getCommandLine)
        {
            Logger = logger;
        }

        public string Name { get; }

        /// <summary>
        /// Process name without extension; a running process of this name is taken over instead
        /// of starting another.
        /// </summary>
        public string ProcessName { get; }

        public Func<string> GetCommandLine { get; }

        public ILogger Logger { get; }

        public Func<uint, bool> StartPredicate { get; set; }

        public Func<uint, bool> ShouldStartAfterEulaCheckPredicate { get; set; }

        public bool UiAccess { get; set; }

        public bool HighIntegrity { get; set; }

        /// <summary>
        /// Milliseconds between checks of the process.
        /// </summary>
        public int PollInterval { get; set; } = 1000;
    }
}
