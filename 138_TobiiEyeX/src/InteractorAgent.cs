/*
 * Connects interactors, which a subclass finds, to the client's snapshot and event calls. For a
 * query, the interface entry point skips work once disposal has begun. Otherwise it asks
 * FindInteractorsAsync for the matching interactors and writes each into the snapshot under ids
 * built from the agent id, then registers the window ids those interactors use. For an interaction
 * event, the interactor id taken from the event is looked up with TryGetInteractor, and the event
 * goes to that interactor only. Dispose marks the agent as disposing before the virtual
 * Dispose(bool) runs, and IsDisposed reports true from then on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX
{
    /// <summary>
    /// A common interactor agent base class.
    /// Use this when another solution to enter interactors in to the client is not viable, 
    /// or when an interactor is consumed and retained elsewhere.
    /// </summary>
    /// <seealso cref="Tobii.EyeX.IInteractorAgent" />
    /// <seealso cref="System.IDisposable" />
    public abstract class InteractorAgent : IInteractorAgent, IDisposable
    {
        /// <summary>
        /// Volatile so that a thread entering PopulateSnapshotAsync sees disposal start as soon as
        /// Dispose sets it; _disposed is set later, by Dispose(bool).
        /// </summary>
        private volatile bool _disposing;
        private bool _disposed;

        protected InteractorAgent(string agentId)
        {
            if (agentId == null) throw new ArgumentNullException("agentId");
            // A null id gets ArgumentNullException, while an empty or whitespace-only id gets
            // ArgumentException.
            if (string.IsNullOrWhiteSpace(agentId)) { throw new ArgumentException("Agent identifier cannot be empty.", "agentId"); }
            
            Id = agentId;
        }

        #region IInteractorAgent
        public string Id { get; private set; }

        public bool IsDisposed { get { return _disposed || _disposing; } }

        public virtual bool SnapshotsSuspended { get; protected set; }

        protected internal abstract bool TryGetInteractor(string id, out IInteractor interactor);

        protected virtual async Task PopulateSnapshotAsync(Model.Snapshot snapshot, Model.Query query, CancellationToken cancellationToken)
        {
            // Materialized to an array so the query result is enumerated once before the snapshot
            // is written.
            var interactors = (await FindInteractorsAsync(query, cancellationToken).ConfigureAwait(false)).ToArray();
            foreach (var interactor in interactors)
            {
                PopulateSnapshotWithInteractor(snapshot, interactor);
            }

            // Add the windows of the snapshot's interactors that are not yet in the snapshot.
            foreach (var windowId in from interactor in snapshot.Interactors select interactor.WindowId into windowId where !snapshot.WindowIds.Contains(windowId) select windowId)
            {
                snapshot.AddWindowId(windowId);
            }
        }

        protected virtual void HandleEvent(Model.InteractionEvent interactionEvent)
        {
            var interactorId = InteractorAgentHelper.GetInteractorIdForEvent(interactionEvent);
            IInteractor interactor;
            if (!TryGetInteractor(interactorId, out interactor))
            {
                // This event is not for us.
                return;
            }

            interactor.HandleEvent(interactionEvent);
        }

        protected abstract Task<System.Collections.Generic.IEnumerable<IInteractor>> FindInteractorsAsync(Model.Query query, CancellationToken cancellationToken);

        protected virtual Task PreviewHandleQueryAsync(Model.Query query, CancellationToken cancellationToken)
        {
            // The default does nothing and returns a task that has already completed.
            // Task.FromResult<object> serves as that completed non-generic Task.
            return Task.FromResult<object>(null);
        }
        #endregion

        /// <summary>
        /// Populates the snapshot with interactor.
        /// </summary>
        /// <param name="snapshot">The snapshot.</param>
        /// <param name="interactor">The interactor.</param>
        protected void PopulateSnapshotWithInteractor(Model.Snapshot snapshot, IInteractor interactor)
        {
            // Both ids combine this agent's Id with the interactor's own ids, so snapshot ids
            // depend on the agent as well as on the interactor.
            var completeInteractorId = InteractorAgentHelper.GetCompleteInteractorId(Id, interactor.Id);
            var completeInteractorParentId = InteractorAgentHelper.GetCompleteInteractorParentId(Id, interactor.ParentId);

            // Create a snapshot interactor of the given type.
            using (var interactorItem = snapshot.CreateInteractor(completeInteractorId, completeInteractorParentId, interactor.WindowId))
            {
                interactor.PopulateSnapshotInteractor(interactorItem);
            }
        }

        async Task IInteractorAgent.PopulateSnapshotAsync(Model.Snapshot snapshot, Model.Query query, CancellationToken cancellationToken)
        {
            // Once Dispose has started, a query adds no interactors and the task completes
            // immediately.
            if (IsDisposed)
            {
                return;
            }
            await PopulateSnapshotAsync(snapshot, query, cancellationToken).ConfigureAwait(false);
        }

        void IInteractorAgent.HandleEvent(Model.InteractionEvent interactionEvent)
        {
            HandleEvent(interactionEvent);
        }

        Task IInteractorAgent.PreviewHandleQueryAsync(Model.Query query, CancellationToken cancellationToken)
        {
            return PreviewHandleQueryAsync(query, cancellationToken);
        }

        public void Dispose()
        {
            // A repeat call, or one made after disposal has begun, returns at once without running
            // Dispose(bool) again.
            if (IsDisposed)
            {
                return;
            }
            // This is set before Dispose(bool) so that IsDisposed is already true while subclass
            // cleanup runs.
            _disposing = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Sets _disposed. An override that skips the base call still leaves IsDisposed true
            // through _disposing.
            _disposed = true;
        }
    }
}
