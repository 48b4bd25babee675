/*
 * Keeps virtual window interactors and queues each one that is added or marked dirty. This lets
 * snapshot requests tell whether anything changed and include the changed windows. Finding
 * intersecting interactors ignores the query, drains that queue and returns every collected
 * window.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;

namespace Tobii.EyeX
{
    public sealed class VirtualWindowsRepository : InteractorRepository<VirtualWindowInteractorBase>
    {
        private readonly ConcurrentQueue<VirtualWindowInteractorBase> _dirtyInteractors = new ConcurrentQueue<VirtualWindowInteractorBase>();

        internal bool HasPendingChanges
        {
            get { return _dirtyInteractors.Any() || DeletedInteractors.Any(); }
        }

        protected override Task<IEnumerable<IInteractor>> FindIntersectingAsync(Model.Query query, CancellationToken cancellationToken)
        {
            return FindIntersectingAsync();
        }

        internal async Task<IEnumerable<IInteractor>> FindIntersectingAsync()
        {
            var windows = CollectInteractors(null) as IEnumerable<IInteractor>;
            var intersectingInteractors = new List<IInteractor>();

            VirtualWindowInteractorBase dirtyInteractor;
            // Dequeuing empties the queue, so afterwards HasPendingChanges reflects only
            // deletions. Dirty entries whose Id is already among the collected windows are
            // skipped. For example, collected A,B and dirty B,C give C,A,B.
            while (_dirtyInteractors.TryDequeue(out dirtyInteractor))
            {
                if (windows.All(interactor => interactor.Id != dirtyInteractor.Id))
                    intersectingInteractors.Add(dirtyInteractor);
            }

            intersectingInteractors.AddRange(windows);

            return intersectingInteractors;
        }

        public override void Add(VirtualWindowInteractorBase interactor)
        {
            base.Add(interactor);
            _dirtyInteractors.Enqueue(interactor);
        }

        protected override void SetDirtyData(VirtualWindowInteractorBase interactor)
        {
            // An update only queues the interactor, and it is reported by the next
            // FindIntersectingAsync.
            _dirtyInteractors.Enqueue(interactor);
        }
    }
}
