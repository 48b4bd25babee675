/*
 * Base for a service-host agent that listens to another agent and passes its interactor updates
 * on. The constructor subscribes to the next agent's InteractorsUpdated event, and disposal
 * unsubscribes. Each update is handed to OnInteractorsUpdated, whose default re-raises the
 * snapshot from this agent.
 */
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Framework;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Convenience implementation for an interaction agent that runs in the service host.
    /// </summary>
    public abstract class PropagatingServerInteractionAgentBase : ServerInteractionAgentBase
    {
        public IInteractionAgent NextAgent { get; private set; }

        protected PropagatingServerInteractionAgentBase(IInteractionAgent nextAgent)
        {
            NextAgent = nextAgent;

            // A null nextAgent fails here with a NullReferenceException.
            NextAgent.InteractorsUpdated += NextAgentOnInteractorsUpdated;
        }

        protected virtual void OnInteractorsUpdated(ISnapshot snapshot)
        {
            RaiseInteractorsUpdated(snapshot);
        }

        protected override void DisposeManagedResources()
        {
            NextAgent.InteractorsUpdated -= NextAgentOnInteractorsUpdated;

            base.DisposeManagedResources();
        }

        private void NextAgentOnInteractorsUpdated(object sender, InteractorsUpdatedEventArgs args)
        {
            // The handler returns at once. Updates run on pool threads and may overlap, and any
            // exception is logged as a warning instead of reaching the next agent.
            Task.Run(() =>
            {
                try
                {
                    OnInteractorsUpdated(args.Snapshot);
                }
                catch (System.Exception e)
                {
                    this.LogWarning("Interactors update failed", e);
                }
            });
        }
    }
}
