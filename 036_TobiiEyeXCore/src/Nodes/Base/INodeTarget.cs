using System;
using System.Threading.Tasks.Dataflow;
using Tobii.EyeX.Common.Logging;

namespace Tobii.EyeX.Core.Nodes.Base
{
    /// <summary>
    /// A node target can be linked to any source node of a compatible type.
    /// </summary>
    /// <typeparam name="TInput">The source node's output type.</typeparam>
    public interface INodeTarget<TInput>
    {
        /// <summary>
        /// The dataflow block that a source links to when it delivers data to this node.
        /// </summary>
        ITargetBlock<TInput> Target { get; }

        /// <summary>
        /// Use this to set whether the node is required to produce data for us at the moment.
        /// </summary>
        bool WantsData { get; }

        /// <summary>
        /// Event to announce whether the node wants data now or not since the last time data was wanted
        /// </summary>
        event EventHandler WantsDataChanged;
    }
}
