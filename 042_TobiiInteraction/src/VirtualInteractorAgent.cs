using System.Collections.Generic;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    /// <summary>
    /// Default implementation of a VirtualInteractorAgent, that manages VirtualInteractors.
    /// </summary>
    public class VirtualInteractorAgent : VirtualInteractorAgent<VirtualInteractor, Rectangle>
    {
        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="agentId">The agent Id.</param>
        /// <param name="defaultWindowId">The default window id.</param>
        public VirtualInteractorAgent(string agentId, string defaultWindowId)
            : base(agentId, defaultWindowId, new InteractorRepository<VirtualInteractor>(), CreateInteractor)
        {
        }

        /// <summary>
        /// Gets the interactors registered within this agent.
        /// </summary>
        /// <exception cref="System.ObjectDisposedException">This agent has been disposed.</exception>
        public IEnumerable<VirtualInteractor> Interactors
        {
            // Returns every interactor in the repository. Throws once the agent is disposed.
            get { return Repository.Find(_ => true); }
        }

        /// <summary>
        /// Adapts the delegate's parameter order (bounds, parentId, z, windowId, id) to the
        /// constructor's order (bounds, id, parentId, windowId, z).
        /// </summary>
        private static VirtualInteractor CreateInteractor(Rectangle bounds, string parentId, double z, string windowId, string id)
        {
            return new VirtualInteractor(bounds, id, parentId, windowId, z);
        }
    }
}
