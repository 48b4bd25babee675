/*
 * Disposable owner of interactors for the host. It can preview a query, fill a snapshot
 * asynchronously in answer to a query with cancellation, and receive interaction events. It also
 * has a flag for suspended snapshots.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Snapshot = Tobii.EyeX.Client.Snapshot;
using Query = Tobii.EyeX.Client.Query;
using InteractionEvent = Tobii.EyeX.Client.InteractionEvent;

namespace Tobii.Interaction
{
    public interface IInteractorAgent : IDisposable
    {
        string Id { get; }
        bool SnapshotsSuspended { get; }

        Task PreviewHandleQueryAsync(Query query, CancellationToken cancellationToken);
        Task PopulateSnapshotAsync(Snapshot snapshot, Query query, CancellationToken cancellationToken);
        void HandleEvent(InteractionEvent interactionEvent);
    }
}
