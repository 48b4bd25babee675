using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.Interaction.Client;
using Tobii.Interaction.Model;

namespace Tobii.Interaction
{
    /// <summary>
    /// Holds interactors keyed by id, and passes those intersecting a query, plus the ones removed
    /// since the last collection, on to the snapshot.
    /// </summary>
    public class InteractorRepository<TInteractor> : IInteractorRepository<TInteractor>, IInteractorRepository, IInteractorProvider
            where TInteractor : class, ICachedBoundsInteractor
    {
        /// <summary>
        /// Interactors contained in this repository. Key = interactor id
        /// </summary>
        protected readonly ConcurrentDictionary<string, TInteractor> Interactors 
            = new ConcurrentDictionary<string, TInteractor>();

        /// <summary>
        /// Interactors who has been removed from this repository is enqueued here.
        /// They must be serialized once so when deleted from snapshot.
        /// </summary>
        protected readonly ConcurrentQueue<TInteractor> DeletedInteractors
            = new ConcurrentQueue<TInteractor>();

        #region Public methods
        /// <summary>
        /// Add interactor to this repository.
        /// </summary>
        /// <param name="interactor">The interactor.</param>
        /// <exception cref="InvalidOperationException">When an interactor with the same identifier is already in the repository.</exception>
        public virtual void Add(TInteractor interactor)
        {
            // An id can appear only once; a duplicate throws before any change handlers are
            // attached.
            if (!Interactors.TryAdd(interactor.Id, interactor))
            {
                throw new InvalidOperationException("Interactor already in repository.");
            }
            // A repository must detach these handlers on removal, or it keeps reacting to
            // interactors it no longer holds.
            interactor.CachedBoundsChanged += SetDirtyBounds;
            interactor.AnyDataChanged += SetDirtyData;
        }

        /// <summary>
        /// Remove interactor from this repository.
        /// </summary>
        /// <param name="interactorId">The interactor identifier.</param>
        public virtual void Remove(string interactorId)
        {
            TInteractor interactor;
            if (Interactors.TryRemove(interactorId, out interactor))
            {
                // A removed interactor is marked deleted and queued, so the next collection can
                // send its deletion to the engine once.
                interactor.SetIsDeleted(true);
                DeletedInteractors.Enqueue(interactor);
                interactor.CachedBoundsChanged -= SetDirtyBounds;
                interactor.AnyDataChanged -= SetDirtyData;
            }
        }

        Task<IEnumerable<IInteractor>> IInteractorProvider.FindIntersectingAsync(Query query, CancellationToken cancellationToken)
        {
            return this.FindIntersectingAsync(query, cancellationToken);
        }

        /// <summary>
        /// Find interactors who's bounds intersect with the query bounds.
        /// </summary>
        /// <param name="query">The query holding the search area. Interactors must fully or partly intersect with this rectangle.</param>
        /// <param name="cancellationToken">A cancellation token.</param>
        /// <returns>All interactors whose bounds intersects with the query bounds.</returns>
        protected virtual async Task<IEnumerable<IInteractor>> FindIntersectingAsync(Query query, CancellationToken cancellationToken)
        {

            Rect queryRect;
            // Queries whose bounds are not rectangular match no interactors. Deleted interactors
            // stay queued in that case.
            if (!query.Bounds.TryGetRectangularData(out queryRect))
            {
                return await Task.FromResult(System.Linq.Enumerable.Empty<IInteractor>());
            }

            // Every collection also drains the deleted queue, so deleted interactors are reported
            // by whichever query runs next, whatever its bounds.
            return CollectInteractors(interactor => interactor.CachedBounds.OverlapsWithRect(queryRect));
        }

        /// <summary>
        /// Finds an interactor by id.
        /// </summary>
        /// <param name="id">interactor id</param>
        /// <param name="interactor">found interactor or null</param>
        /// <returns>true if interactor was found.</returns>
        public bool TryGet(string id, out IInteractor interactor)
        {
            TInteractor found;
            var result = this.Interactors.TryGetValue(id, out found);
            interactor = found;
            return result;
        }

        /// <summary>
        /// Remove all interactors from repository.
        /// </summary>
        public void Clear()
        {
            // Each interactor is removed as by Remove, so it is marked, queued and detached.
            foreach (var interactorId in Interactors.Keys)
            {
                Remove(interactorId);
            }
        }

        /// <summary>
        /// Find all interactors matching the predicate.
        /// </summary>
        /// <param name="predicate"></param>
        /// <returns></returns>
        public IEnumerable<TInteractor> Find(Func<TInteractor, bool> predicate)
        {
            // Lazy: the predicate runs only during enumeration, against the dictionary as it is
            // then.
            return Interactors
                        .Select(pair => pair.Value)
                        .Where(predicate);
        }

        #endregion

        protected IEnumerable<IInteractor> CollectInteractors(Func<TInteractor, bool> predicate)
        {
            var interactors = new List<ICachedBoundsInteractor>();

            //concat non-deleted and deleted interactors
            if (predicate != null)
            {
                interactors.AddRange(Interactors.Select(kvp => kvp.Value)
                                                .Where(predicate));
            }
            TInteractor interactor;
            // Dequeuing means each deletion is sent in exactly one collection.
            while (DeletedInteractors.TryDequeue(out interactor))
            {
                // Marked again here in case IsDeleted was changed after the interactor was
                // removed.
                interactor.SetIsDeleted(true);
                interactors.Add(interactor);
            }
            
            return interactors;
        }

        #region IInteractorRepository implementation
        void IInteractorRepository.Add(IInteractor interactor)
        {
            var concreteInteractor = interactor as TInteractor;
            if (concreteInteractor == null)
            {
                throw new ArgumentException("Interactor needs to be of type " + typeof (TInteractor) + ".", "interactor");
            }

            Add(concreteInteractor);
        }

        IEnumerable<IInteractor> IInteractorRepository.Find(Func<IInteractor, bool> predicate)
        {
            return this.Find(predicate);
        }
        #endregion

        private void SetDirtyBounds(object source, EventArgs eventArgs)
        {
            // The cast assumes only interactors of this repository raise these events, which holds
            // because handlers are attached only in Add.
            SetDirtyBounds((TInteractor)source);
        }

        private void SetDirtyData(object source, EventArgs eventArgs)
        {
            SetDirtyData((TInteractor)source);
        }

        protected virtual void SetDirtyBounds(TInteractor interactor)
        {
            // By default a change in bounds is treated as a data change.
            SetDirtyData(interactor);
        }

        protected virtual void SetDirtyData(TInteractor interactor)
        {
            //Do nothing.
        }
    }
}
