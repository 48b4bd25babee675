/*
 * Describes how a ProcessAgentManager finds its process: the name, optional main-window and
 * start-argument filters, whether it is a star agent, and the retry delay.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore
{
    internal class ProcessSearchParams
    {
        private const int DefaultRetryDelayMs = 3000;

        public ProcessSearchParams(string agentName)
        {
            AgentName = agentName;
            ProcessName = agentName;
            RetryDelayMs = DefaultRetryDelayMs;
        }

        public string AgentName { get; set; }
        public string ProcessName { get; set; }
        /// <summary>
        /// Null or true accepts any main window handle; only false requires a nonzero one.
        /// </summary>
        public bool? MainWindowHandleCanBeZero { get; set; }
        public bool IsStarAgent { get; set; }
        public int RetryDelayMs { get; set; }
        public Func<string, bool> StartArgsCheckFunc { get; set; }
    }
}
