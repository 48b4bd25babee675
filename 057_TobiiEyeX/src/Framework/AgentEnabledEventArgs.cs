/*
 * Event data telling whether the agent with the given id is enabled, and DebuggerStepThrough makes
 * the debugger step over its members.
 */
using System;
using System.Diagnostics;

namespace Tobii.EyeX.Framework
{
    [DebuggerStepThrough]
    public class AgentEnabledEventArgs : EventArgs
    {
        public AgentEnabledEventArgs(string agentId, bool isEnabled)
        {
            AgentId = agentId;
            IsEnabled = isEnabled;
        }

        public string AgentId { get; set; }

        public bool IsEnabled { get; set; }
    }
}
