/*
 * Wraps an interactor provider in an agent that answers queries with only the interactors worth
 * resending. Each query asks the provider for intersecting interactors and drops those whose
 * checksum is unchanged and that were last sent within the cache timeout. It then adds back any
 * ancestors needed to form a tree. A concurrent dictionary keyed by interactor id remembers the
 * tick and checksum last sent, and it is pruned in the background about every thirty seconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Model;


namespace Tobii.EyeX
{

    public class ProviderInteractorAgent<TProvider> : InteractorAgent
        where TProvider : IInteractorProvider
    {
        private const long DefaultCacheInvalidationTicks = TimeSpan.TicksPerMillisecond * 400; // 0.4s
        private const long InvalidatedCacheCollectionTicks = TimeSpan.TicksPerSecond * 30; // 30s

        /// <summary>
        /// Starting at zero means the first query that reaches the filter also starts a prune.
        /// </summary>
        private readonly long _cacheInvalidationTicks;
        private long _lastInvalidatedCacheCollectionTicks;

        protected TProvider Provider { get; private set; }

        private readonly ConcurrentDictionary<string, CachedInteractorInfo> _cachedInteractorInfos =
            new ConcurrentDictionary<string, CachedInteractorInfo>();

        protected ProviderInteractorAgent(
            string agentId, TProvider provider, TimeSpan? cacheTimeout = null)
            : base(agentId)
        {
            Provider = provider;
            // With no timeout given, 400 ms becomes 4,000,000 ticks, since each millisecond is
            // 10,000 ticks.
            _cacheInvalidationTicks = (cacheTimeout ??
                                      TimeSpan.FromTicks(DefaultCacheInvalidationTicks)).Ticks;
        }

        protected override async Task<IEnumerable<IInteractor>> FindInteractorsAsync(
            Query query, CancellationToken cancellationToken)
        {
            var interactorsFromQuery = await Provider.FindIntersectingAsync(
                query,
                cancellationToken);

            var interactors = FilterCachedInteractors(interactorsFromQuery);

            return InteractorAgentHelper.BuildInteractorTree(interactors, TryGetInteractor);
        }

        protected override Task PopulateSnapshotAsync(Snapshot snapshot,
            Query query, CancellationToken cancellationToken)
        {
            snapshot.SetPropertyValue("NonAuthoritativeWindowIds", query.GetCachedWindowIds());
            return base.PopulateSnapshotAsync(snapshot, query, cancellationToken);
        }

        protected internal override bool TryGetInteractor(string id, out IInteractor interactor)
        {
            return Provider.TryGet(id, out interactor);
        }

        private IEnumerable<IInteractor> FilterCachedInteractors(IEnumerable<IInteractor> interactors)
        {
            var now = DateTime.UtcNow.Ticks;

            var filteredInteractors = new List<IInteractor>();

            foreach (var interactor in interactors)
            {
                var currentChecksum = interactor.GetChecksum();
                CachedInteractorInfo cachedInteractorInfo;
                var interactorIdValid =
                    _cachedInteractorInfos.TryGetValue(interactor.Id, out cachedInteractorInfo);
                // When the id is not cached, cachedInteractorInfo is the default struct with tick
                // and checksum zero, so these comparisons run against zeros, and interactorIdValid
                // being false sends the interactor anyway.
                bool interactorSnapshotUpdated = cachedInteractorInfo.Checksum != currentChecksum;
                bool timeoutPassed = (now - cachedInteractorInfo.Tick) >= _cacheInvalidationTicks;

                // For example, if an interactor was sent at tick T, a query at T plus 3,000,000
                // ticks with the same checksum skips it. A query at T plus 4,000,000 ticks sends
                // it again under the default timeout.
                if (!interactorIdValid || interactorSnapshotUpdated || timeoutPassed)
                {
                    filteredInteractors.Add(interactor);

                    // Deleted interactors are still included in the result, but their cache entry
                    // is removed rather than refreshed.
                    if (!interactor.IsDeleted)
                        _cachedInteractorInfos.AddOrUpdate(interactor.Id,
                            id => new CachedInteractorInfo
                            {
                                Tick = now, Checksum = currentChecksum
                            },
                            (id, oldInfo) => new CachedInteractorInfo
                            {
                                Tick = now, Checksum = currentChecksum
                            });
                    else
                        _cachedInteractorInfos.TryRemove(interactor.Id, out cachedInteractorInfo);
                }
            }

            // collect cached snapshot infos if at least one certain time has passed since the last collection
            if (now - _lastInvalidatedCacheCollectionTicks > InvalidatedCacheCollectionTicks)
            {
                // The prune runs on a separate task that is not awaited. It removes entries older
                // than the cache timeout, not older than the thirty-second interval.
                Task.Factory.StartNew(() =>
                    _cachedInteractorInfos
                        .Where(info => now - info.Value.Tick >= _cacheInvalidationTicks)
                        .Select(info => info.Key)
                        .Do(interactorId =>
                        {
                            CachedInteractorInfo temp;
                            _cachedInteractorInfos.TryRemove(interactorId, out temp);
                        }));

                // The timestamp advances when the prune is started, not when it finishes.
                _lastInvalidatedCacheCollectionTicks = now;
            }

            return filteredInteractors;
        }

        private struct CachedInteractorInfo
        {
            public long Tick { get; set; }
            public int Checksum { get; set; }
        }
    }

}
