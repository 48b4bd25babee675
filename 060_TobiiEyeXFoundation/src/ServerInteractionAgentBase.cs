using System;
using Tobii.EyeX.Common;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Foundation
{
    /// <summary>
    /// Minimal abstract base class for an interaction agent that runs in the service host.
    /// </summary>
    public abstract class ServerInteractionAgentBase : DisposableObservableBase, IInteractionAgent
    {
        public abstract void HandleQuery(IQuery query);
        public abstract void HandleEvent(IInteractionEvent @event);

        public event EventHandler<InteractorsUpdatedEventArgs> InteractorsUpdated;

        /// <summary>
        /// Subclasses call this to publish a snapshot; a propagating agent subscribed to this one
        /// receives it and passes it further along the chain.
        /// </summary>
        protected void RaiseInteractorsUpdated(ISnapshot snapshot)
        {
            InteractorsUpdated.RaiseSafe(this, new InteractorsUpdatedEventArgs(snapshot));
        }
    }
}
