using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    public sealed class VirtualWindowsRepository : InteractorRepository<VirtualWindowBase>
    {
        /// <summary>
        /// Windows added or changed since the last snapshot. Drained by FindIntersectingAsync.
        /// </summary>
        private readonly ConcurrentQueue<VirtualWindowBase> _dirtyInteractors = new ConcurrentQueue<VirtualWindowBase>();

        /// <summary>
        /// True while any addition, change or deletion is not yet reported. This is what lets the
        /// agent skip snapshots.
        /// </summary>
        internal bool HasPendingChanges => _dirtyInteractors.Any() || DeletedInteractors.Any();

        protected override Task<IEnumerable<IInteractor>> FindIntersectingAsync(Query query, CancellationToken cancellationToken)
        {
            return FindIntersectingAsync();
        }

        // used by VirtualWindowsAgent.PopulateSnapshot
        internal async Task<IEnumerable<IInteractor>> FindIntersectingAsync()
        {
            // get all (non-deleted) virtual windows and the deleted interactors
            var interactors = CollectInteractors(null);

            var currentVirtualWindows = (interactors as List<IInteractor>) ?? interactors.ToList();
            var virtualWindowsInSnapshot = new List<IInteractor>();

            // Read all dirty interactors and add those virtual windows which are not already in the matched windows (after applying the filter). These will be first on the
            // list in order to have non-occluding interactors outside the gaze aware window bounds to work properly.
            VirtualWindowBase dirtyInteractor;
            // Dequeuing empties the queue, so each dirty window is reported once.
            while (_dirtyInteractors.TryDequeue(out dirtyInteractor))
            {
                // Windows already in the current list are skipped, so no id appears twice in the
                // snapshot.
                if (currentVirtualWindows.All(interactor => interactor.Id != dirtyInteractor.Id))
                {
                    virtualWindowsInSnapshot.Add(dirtyInteractor);
                }
            }

            // Dirty windows come first, followed by the current windows and the deleted ones.
            virtualWindowsInSnapshot.AddRange(currentVirtualWindows);

            return await Task.FromResult(virtualWindowsInSnapshot);
        }

        public override void Add(VirtualWindowBase interactor)
        {
            base.Add(interactor);

            _dirtyInteractors.Enqueue(interactor);
        }

        protected override void SetDirtyData(VirtualWindowBase interactor)
        {
            // do not allow multiple versions in queue
            if (_dirtyInteractors.Contains(interactor))
            {
                return;
            }

            _dirtyInteractors.Enqueue(interactor);
        }
    }
}
