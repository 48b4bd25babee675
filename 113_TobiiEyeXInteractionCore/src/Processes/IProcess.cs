using System;

namespace Tobii.EyeX.Interaction.Core.Processes
{
    /// <summary>
    /// Wrapper value and functions provided by System.Diagnostic.Process class.
    /// </summary>
    public interface IProcess : IProcessInfo
    {
        /// <summary>
        /// Sets whether the Exited event should be enabled when the process terminates. The default is false.
        /// </summary>
        bool EnableRaisingEvents { get; set; }

        /// <summary>
        /// Occurs when a process exits.
        /// Subscription to this event is an equivalent of calling the following Process's methods: "EnableRaisingEvents = true, Process.WaitForExit()"
        /// </summary>
        event EventHandler Exited;
    }
}
