using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Mediation;
using Tobii.Interaction.Framework;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.World
{
    /// <summary>
    /// Maintains a cache of global interactors that is used for resolving queries
    /// for global interactors. This makes it possible to know which interactor windows
    /// are global even if the originals are unavailable.
    /// </summary>
    public class GlobalInteractorCache : PropagatingServerInteractionAgentBase
    {
        #region Private fields

        readonly ITimestamper _timestamper;

        // Holds a cached snapshot with all currently cached global interactors.
        Snapshot _cachedSnapshot;

        // Holds all known global interactors.
        readonly Dictionary<string, IInteractor> _cachedInteractors = new Dictionary<string, IInteractor>();

        // Synchronizes access to the snapshot and interactors.
        readonly object _interactorsLock = new object();

        #endregion Private fields

        #region Construction

        /// <summary>
        /// Constructs a new instance of the GlobalInteractorCache class.
        /// </summary>
        /// <param name="interactorAgentResolver">
        /// Function which resolves the next interactor agent of an interactor agent of a given type.
        /// </param>
        /// <param name="timestamper">Timestamper.</param>
        public GlobalInteractorCache(Func<Type, IInteractionAgent> interactorAgentResolver, ITimestamper timestamper)
            : base(interactorAgentResolver(typeof(Mediator)))
        {
            _timestamper = timestamper;
        }

        #endregion Construction

        /// <summary>
        /// Called whenever someone queried for world interactors.
        /// Forwards the query to the next interactor agent and pushes an updated snapshot of
        /// currently known interactors back to the subscribers.
        /// </summary>
        public override void HandleQuery(IQuery query)
        {
            // Forward the query to the mediator. This is what populates the local
            // interactors for this interactor agent instance.
            try
            {
                // Failures from the next agent are logged so the snapshot push below still runs,
                // but an invalid query is rethrown so the caller sees it.
                NextAgent.HandleQuery(query);
            }
            catch (InvalidQueryException)
            {
                throw;
            }
            catch (Exception ex)
            {
                this.LogWarning("Handle query failed", ex);
            }

            // Update subscribers on local changes to the global interactors.
            try
            {
                lock (_interactorsLock)
                {
                    // Nothing is pushed until at least one global interactor has been cached, so
                    // queries that arrive before any global snapshot cause no empty update.
                    if (!_cachedInteractors.Any())
                        return;
                }

                // This runs outside the lock because PushGlobalInteractorSnapshot takes the lock
                // itself and raises events to subscribers.
                PushGlobalInteractorSnapshot();
            }
            catch (Exception ex)
            {
                this.LogWarning("Push of global interactors snapshot failed", ex);
            }
        }

        /// <summary>
        /// Always forwards any event to the mediator.
        /// </summary>
        public override void HandleEvent(IInteractionEvent @event)
        {
            try
            {
                NextAgent.HandleEvent(@event);
            }
            catch (InvalidEventException)
            {
                // An invalid event is passed back to the caller; any other failure downstream is
                // only logged.
                throw;
            }
            catch (Exception ex)
            {
                this.LogWarning("Handle event failed", ex);
            }
        }

        /// <summary>
        /// Updates the collection of global interactors based on the given collection of interactors.
        /// </summary>
        void UpdateGlobalInteractors(IEnumerable<IInteractor> interactors)
        {
            // The input is materialized once because it is read twice: inside the lock and again
            // when the deleted entries are collected.
            var interactorsList = interactors.ToList();
            List<IInteractor> deletedInteractors;

            lock (_interactorsLock)
            {
                // Any change invalidates the cached snapshot, so the next push without deletions
                // builds a fresh one from the dictionary.
                _cachedSnapshot = null;

                foreach (var interactor in interactorsList)
                {
                    var id = interactor.Id;

                    // If the interactor is set as deleted we want to remove it and move on to the next one.
                    if (interactor.IsDeleted)
                    {
                        // Deleted interactors leave the dictionary, and an ID that was never
                        // cached is skipped without error.
                        if (_cachedInteractors.Remove(id))
                            this.LogInfo("Removed global interactor: " + id);
                        continue;
                    }

                    // Add or update the interactor in the cache.
                    if (!_cachedInteractors.Remove(id))
                        this.LogInfo("Adding global interactor: " + id);
                    // The entry is removed and then added rather than indexed, so the log says
                    // whether the ID was new. The net effect is always that the latest interactor
                    // is stored under its ID.
                    _cachedInteractors.Add(id, interactor);
                }
            }

            // Deleted entries are taken from the input, because the dictionary no longer holds
            // them. They are sent once so subscribers drop any copies they still hold.
            deletedInteractors = interactorsList.Where(interactor => interactor.IsDeleted).ToList();

            // Push but make sure we send the deleted interactors in case subscribers believed
            // old local interactors were still alive.
            PushGlobalInteractorSnapshot(deletedInteractors);
        }

        /// <summary>
        /// deletedInteractors may be null. A non-empty list always forces a rebuild so the
        /// deletions reach subscribers; otherwise the cached snapshot is reused.
        /// </summary>
        void PushGlobalInteractorSnapshot(List<IInteractor> deletedInteractors = null)
        {
            Snapshot snapshot;

            // If there are deleted interactors in the list we have to send a new snapshot based on
            // the new set of interactor cache data.
            // NOTE: If we don't have any deleted interactors and a cached snapshot exist, we can skip creating a
            //       new snapshot even if we updated some interactors.
            if ((deletedInteractors != null && deletedInteractors.Any()) || !TryGetCachedSnapshot(out snapshot))
                snapshot = CreateAndCacheSnapshot(deletedInteractors);

            // The timestamp is refreshed on every push, including reused snapshots, so receivers
            // treat the data as current.
            snapshot.Timestamp = _timestamper.GetTimestampMs();
            RaiseInteractorsUpdated(snapshot);
        }

        bool TryGetCachedSnapshot(out Snapshot snapshot)
        {
            lock (_interactorsLock)
            {
                return (snapshot = _cachedSnapshot) != null;
            }
        }

        Snapshot CreateAndCacheSnapshot(IEnumerable<IInteractor> deletedInteractors)
        {
            lock (_interactorsLock)
            {
                // The values are copied inside the lock, so the snapshot does not see later
                // changes to the dictionary.
                var interactors = _cachedInteractors.Values.ToList();

                if (deletedInteractors != null && deletedInteractors.Any())
                {
                    interactors.AddRange(deletedInteractors);
                    return CreateSnapshot(interactors);
                }

                // The snapshot that is cached holds only the live interactors. It stays cached
                // until the next UpdateGlobalInteractors clears it.
                _cachedSnapshot = CreateSnapshot(interactors);
                return _cachedSnapshot;
            }
        }

        Snapshot CreateSnapshot(IEnumerable<IInteractor> interactors)
        {
            // The bounds are empty because global interactors are not tied to a screen region.
            return Snapshot.Create(_timestamper.GetTimestampMs(), Bounds.Empty, interactors, new[]{"GlobalInteractorWindowId"});
        }

        protected override void OnInteractorsUpdated(ISnapshot snapshot)
        {
            // Global snapshots are kept by this cache and are not propagated upward. All other
            // snapshots pass through to the base class.
            if (snapshot.Bounds.BoundsType == BoundsType.None)
            {
                UpdateGlobalInteractors(snapshot.Interactors);
                return;
            }

            base.OnInteractorsUpdated(snapshot);
        }
    }
}
