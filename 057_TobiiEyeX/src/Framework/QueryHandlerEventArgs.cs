using System;

namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Event argument containing the state of a certain handler.i.e <see cref="string"/> AgentId
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class QueryHandlerEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the agent identifier.
        /// </summary>
        /// <value>
        /// The agent identifier.
        /// </value>
        public string AgentId { get; private set; }

        /// <summary>
        /// Gets the target process identifier.
        /// </summary>
        /// <value>
        /// The target process identifier.
        /// </value>
        public string TargetProcessId { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryHandlerEventArgs"/> class.
        /// </summary>
        /// <param name="agentId">The agent identifier.</param>
        /// <param name="targetProcessid">The target processid.</param>
        public QueryHandlerEventArgs(string agentId, string targetProcessid)
        {
            // Both identifiers are stored as given, with no check for null or empty.
            AgentId = agentId;
            TargetProcessId = targetProcessid;
        }
    }

}
