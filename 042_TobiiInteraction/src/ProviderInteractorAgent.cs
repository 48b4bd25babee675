namespace Tobii.Interaction
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Model;

    /// <summary>
    /// Class that aids with creating interactor agents.
    /// </summary>
    /// <typeparam name="TProvider">The type of interactor provider.</typeparam>
    public class ProviderInteractorAgent<TProvider> : InteractorAgent where TProvider : IInteractorProvider
    {
        /// <summary>
        /// Gets the provider.
        /// </summary>
        protected TProvider Provider { get; private set; }

        private readonly ConcurrentDictionary<string, CachedInteractorInfo> _cachedInteractorInfos = new ConcurrentDictionary<string, CachedInteractorInfo>();
        /// <summary>
        /// 4,000,000 TimeSpan ticks is 0.4 s. The cache ages are measured in Stopwatch ticks, so the
        /// timeout is converted to those in the constructor.
        /// </summary>
        private const long DefaultCacheInvalidationTicks = 4000000;
        private const long InvalidatedCacheCollectionTicks = 3 * 100000000;

        private readonly long _cacheInvalidationTicks;
        private long _lastInvalidatedCacheCollectionTicks;

        private readonly Stopwatch _stopwatch;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProviderInteractorAgent&lt;TProvider&gt;"/> class.
        /// </summary>
        /// <param name="agentId">The id of the interactor agent.</param>
        /// <param name="provider">The interactor provider.</param>
        protected ProviderInteractorAgent(string agentId, TProvider provider, TimeSpan? cacheTimeout = null)
            : base(agentId)
        {
            Provider = provider;
            // A null timeout uses the default. The result is converted to Stopwatch ticks, since it
            // is compared with Stopwatch tick differences, not with TimeSpan time.
            _cacheInvalidationTicks = (long)((cacheTimeout ?? TimeSpan.FromTicks(DefaultCacheInvalidationTicks)).Ticks * (double)Stopwatch.Frequency / TimeSpan.TicksPerSecond);
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        /// <summary>
        /// Find interactors.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The found interactors.</returns>
        protected async override Task<IEnumerable<IInteractor>> FindInteractorsAsync(Query query, CancellationToken cancellationToken)
        {
            var intersectingInteractors = await Provider.FindIntersectingAsync(query, cancellationToken);

            var filteredInteractors = FilterCachedInteractors(intersectingInteractors);

            return InteractorAgentHelper.BuildInteractorTree(filteredInteractors, TryGetInteractor);
        }

        /// <summary>
        /// Populate a snapshot.
        /// </summary>
        /// <param name="snapshot">The snapshot.</param>
        /// <param name="query">The query.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Task.</returns>
        protected override Task PopulateSnapshotAsync(Snapshot snapshot, Query query, CancellationToken cancellationToken)
        {
            if (query != null)
            {
                snapshot.SetPropertyValue("NonAuthoritativeWindowIds", query.GetCachedWindowIds());
            }

            return base.PopulateSnapshotAsync(snapshot, query, cancellationToken);
        }

        /// <summary>
        /// Tries to get an interactor with the designated <paramref name="id"/>.
        /// </summary>
        /// <param name="id">The id of the interactor.</param>
        /// <param name="interactor">Outputs the found interactor.</param>
        protected internal override bool TryGetInteractor(string id, out IInteractor interactor)
        {
            return Provider.TryGet(id, out interactor);
        }

        private IEnumerable<IInteractor> FilterCachedInteractors(IEnumerable<IInteractor> interactors)
        {
            var now = _stopwatch.ElapsedTicks;

            var result = new List<IInteractor>();

            foreach (var interactor in interactors)
            {
                var currentChecksum = interactor.GetChecksum();
                CachedInteractorInfo cachedInteractorInfo;
                var hasCachedInteractor = _cachedInteractorInfos.TryGetValue(interactor.Id, out cachedInteractorInfo);

                // An interactor is sent again when it is new to the cache, when its checksum has
                // changed, or when its cache entry is older than the timeout, so unchanged data is
                // still resent from time to time.
                if (!hasCachedInteractor ||
                    currentChecksum != cachedInteractorInfo.Checksum ||
                    now - cachedInteractorInfo.Tick >= _cacheInvalidationTicks)
                {
                    result.Add(interactor);

                    // A deleted interactor is sent once and its cache entry is dropped; if it
                    // shows up again it is treated as new.
                    if (!interactor.IsDeleted)
                    {
                        _cachedInteractorInfos.AddOrUpdate(interactor.Id, 
                            _ => new CachedInteractorInfo { Tick = now, Checksum = currentChecksum }, 
                            (_, __) => new CachedInteractorInfo { Tick = now, Checksum = currentChecksum });
                    }
                    else
                    {
                        CachedInteractorInfo _;
                        _cachedInteractorInfos.TryRemove(interactor.Id, out _);
                    }
                }
            }

            // Clean up invalidated cache every n invalidated cache collection ticks.
            if (now - _lastInvalidatedCacheCollectionTicks > InvalidatedCacheCollectionTicks)
            {
                // The cleaning operation is quite expensive and is moved into a task.
                var _ = Task.Factory.StartNew(() => _cachedInteractorInfos
                    .Where(info => now - info.Value.Tick >= _cacheInvalidationTicks)
                    .Select(info => info.Key)
                    .Do(interactorId =>
                    {
                        CachedInteractorInfo __;
                        _cachedInteractorInfos.TryRemove(interactorId, out __);
                    }));

                // The timestamp is set before the sweep task has finished, so at most one sweep is
                // started per interval.
                _lastInvalidatedCacheCollectionTicks = now;
            }

            return result;
        }

        /// <summary>
        /// This is a value type, so an update always replaces the whole entry rather than changing
        /// it in place.
        /// </summary>
        private struct CachedInteractorInfo
        {
            public long Tick { get; set; }
            public int Checksum { get; set; }
        }
    }
}
