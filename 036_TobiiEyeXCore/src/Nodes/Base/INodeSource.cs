using System;
using Tobii.EyeX.Common.Logging;

namespace Tobii.EyeX.Core.Nodes.Base
{
    /// <summary>
    /// A node that produces data and forwards it to linked target nodes.
    /// </summary>
    /// <typeparam name="TOutput">Type of this node's outgoing data.</typeparam>
    public interface INodeSource<TOutput> : IDisposable
    {
        /// <summary>
        /// Directs data produced by this node to a target node.
        /// </summary>
        /// <param name="nodeTarget">The target node.</param>
        void LinkTo(INodeTarget<TOutput> nodeTarget);

        /// <summary>
        /// True if any node downstream from this one wants data.
        /// </summary>
        bool AnyTargetWantsData { get; }

        /// <summary>
        /// Raised when AnyTargetWantsData changes.
        /// </summary>
        event EventHandler AnyTargetWantsDataChanged;
    }
}
