using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.LockingStructure;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Combines state from many providers into one bag per request, and fans out each set first to
    /// store observers and then to all other observers. Path locks stop a set from running
    /// alongside reads or writes on overlapping paths.
    /// </summary>
    public class StateManager : DisposableBase, IStateManager
    {
        private readonly IInstrumentation _instrumentation;
        private ConcurrentBag<IStateProvider> _providers = new ConcurrentBag<IStateProvider>();
        /// <summary>
        /// A dictionary used as a set, so adding the same observer twice keeps one entry and
        /// removing it is a keyed lookup.
        /// </summary>
        private readonly ConcurrentDictionary<IStateObserver, IStateObserver> _observers = new ConcurrentDictionary<IStateObserver, IStateObserver>();
        private readonly LockingStructure<OverlapBlockingPath> _pathLocks = new LockingStructure<OverlapBlockingPath>();

        public StateManager(IInstrumentation instrumentation, IEnumerable<IStateProviderAndObserver> observerAndProviders = null)
        {
            _instrumentation = instrumentation;

            if (observerAndProviders != null)
            {
                foreach (IStateProviderAndObserver provider in observerAndProviders)
                {
                    AddObserver(provider);
                    AddProvider(provider);
                }
            }
        }

        /// <summary>
        /// Only the shortest paths are returned. If one provider gives a path and another gives a
        /// path inside it, only the enclosing one is listed.
        /// </summary>
        public IEnumerable<PropertyPath> ProvidesPaths
        {
            get
            {
                var paths = _providers.SelectMany(provider => provider.ProvidesPaths).ToList();

                // Remove supersets.
                return paths.Where(path => !paths.Any(path.RepresentsSubsetOf)).Distinct();
            }
        }

        internal Task NotifyObserversAsyncTask { get; private set; }

        public async Task<IStateBag> GetState(PropertyPath pathToState)
        {
            using (_pathLocks.AquireReadLock(pathToState))
            {
                _instrumentation.Increment(CounterEnum.StateGet, 1);

                bool clientAdjusted = false;
                PropertyPath clientAdjustedState = pathToState;
                PropertyPath clientRoot = null;
                // A path whose first segment starts with "{" carries a client root. Providers are
                // matched against the path without that root, and the root is put back when each
                // provider is queried.
                if (pathToState.Path.StartsWith("{"))
                {
                    clientAdjusted = true;
                    clientAdjustedState = pathToState.DropRoot();
                    clientRoot = pathToState.Root();
                }

				// We get the providers which provide the path requested to prioritize the order in which we ask them via GetState.
				// Longest property path goes first to ensure the whole subset is provided first before sequential calls to GetState uses the identical bag returned from the first GetState.
                var providersForPath =
                    _providers.SelectMany(provider => provider.ProvidesPaths.Where(path => path.Overlaps(clientAdjustedState)), (provider, path) => new {provider, path})
                              .OrderBy(pathAndProvider => pathAndProvider.path.Length())
						      .ToList();

                // If there are no providers for the requested path we return null.
                var providerAndPath = providersForPath.FirstOrDefault();
                // No provider overlaps the path, so there is no state to build.
                if (providerAndPath == null)
                {
                    return null;
                }

                // If the state provided is a superset of all property paths provided then we only need to call GetState on the supersetProvider.
                bool hasRootProvider = !providerAndPath.path.RepresentsStrictSubsetOf(clientAdjustedState);

                // Fetch state from the superset state provider or just ignore that provider.
                bool rootIsNull = false;
                IStateBag superset = null;
                // Only the first provider in the sorted list can be the root. The bag it returns
                // becomes the base that the narrower results are merged into.
                if (hasRootProvider)
                {
                    superset = await providerAndPath.provider.GetState(pathToState).ConfigureAwait(false);
                }

                // Initiate the return value either with the state bag of the superset state or as an empty state bag.
                IStateBag stateBag;
                if (superset != null)
                {
                    // Make a deep copy of the shared superset so we don't modify it using the set operation.
                    stateBag = superset.Copy();
                }
                else if (!hasRootProvider || providersForPath.Count > 1)
                {
                    // With no root bag, the narrower results are merged into
                    // an empty bag. rootIsNull marks it so that an all-null result still comes
                    // back as null.
                    stateBag = StateBag.CreateEmpty(pathToState);
                    rootIsNull = true;
                }
                else
                {
                    // There is exactly one provider, it is the root, and it gave nothing, so
                    // there is nothing to return.
                    return null;
                }

                bool allSubsetsAreNull = true;
                // The remaining providers are queried at the same time. A provider path that
                // encloses the requested path is narrowed to the requested path, so no provider
                // returns more than was asked for.
                IStateBag[] sets =
                    await
                        Task.WhenAll(
                            providersForPath.Skip(hasRootProvider ? 1 : 0) // Skip the shared/root provider since it's already fetched and stated.
                                            .Select(
                                                providerForPath =>
                                                    new
                                                    {
													    providerForPath.provider,
													    path = clientAdjusted ? providerForPath.path.AddRoot(clientRoot.Path) : providerForPath.path
                                                    })
                                            .Select(
                                                providerForPath =>
                                                    new
                                                    {
                                                        providerForPath.provider,
                                                        path = providerForPath.path.RepresentsSupersetOf(pathToState) ? pathToState : providerForPath.path
                                                    })
                                            .Select(providerForPath => providerForPath.provider.GetState(providerForPath.path))).ConfigureAwait(false);

                // Each subset is deep-copied before it is grafted onto the bag, so the merged
                // result never shares data with a provider's bag.
                foreach (IStateBag set in sets.Where(set => set != null))
                {
                    StateBag copy = new StateBag(set.RepresentsNode.Leaf(), set.Data.CreateDeepCopy());
                    stateBag.SetNodeAtPath(set.RepresentsNode, copy);
                    allSubsetsAreNull = false;
                }

                // If the state provided is the same as no state the return null.
                return rootIsNull && allSubsetsAreNull ? null : stateBag;
            }
        }

        /// <summary>
        /// Work runs on the thread pool under a write lock on the bag's path. Store observers are
        /// notified first, while the write lock is still held, so stores hold the new value before
        /// anyone else reacts.
        /// </summary>
        public Task SetState(IStateBag stateBag)
        {
            return Task.Run(() =>
            {
                using (ScopedLockingStructureLock<OverlapBlockingPath> writeLock = _pathLocks.AquireWriteLock(stateBag.RepresentsNode))
                {
                    _instrumentation.Increment(CounterEnum.StateSet, 1);

                    bool clientAdjusted = false;
                    PropertyPath clientAdjustedState = stateBag.RepresentsNode;
                    PropertyPath clientRoot = null;
                    if (stateBag.RepresentsNode.Path.StartsWith("{"))
                    {
                        clientAdjusted = true;
                        clientAdjustedState = stateBag.RepresentsNode.DropRoot();
                        clientRoot = stateBag.RepresentsNode.Root();
                    }

                    // Store do not update data, but only observe and hold on to data in memory and thereby we notify them first since they have higher priority.
                    List<IStateObserver> relevantStoreObservers = _observers.Select(kvp => kvp.Value).Where(observer => observer.IsStore)
                                                                            .Where(observer => observer.ObservesPaths.Any(path => path.Overlaps(clientAdjustedState))).ToList();

                    NotifyStoreObservers(stateBag, relevantStoreObservers, clientAdjusted, clientAdjustedState, clientRoot);

                    // notify all listeners that do not store data about the change using a read lock on the paths observed.
                    writeLock.DowngradeToReadLock();

                    // The write lock is now a read lock. Non-store observers are matched on the
                    // full path, client root included, unlike the stores above.
                    List<IStateObserver> relevantObservers = _observers.Select(kvp => kvp.Value)
                                                                       .Where(observer => !observer.IsStore)
                                                                       .Where(observer => observer.ObservesPaths.Any(path => path.Overlaps(stateBag.RepresentsNode))).ToList();

                    // Fire-and-forget: the task returned by SetState does not wait for non-store
                    // observers to finish.
                    NotifyObserversAsync(stateBag, relevantObservers);
                }
            });
        }

        /// <summary>
        /// Sends the current merged state to non-store observers again without changing it. Store
        /// observers are not told.
        /// </summary>
        public Task ForwardStateToNonStoreObservers(PropertyPath pathToState)
        {
            return Task.Run(async () =>
            {
                List<IStateObserver> relevantObservers;
                using (_pathLocks.AquireReadLock(pathToState))
                {
                    IStateBag stateBag = await GetState(pathToState).ConfigureAwait(false);
                    if (stateBag == null)
                    {
                        return;
                    }

                    relevantObservers =
                        _observers.Select(kvp => kvp.Value)
                                  .Where(observer => observer.ObservesPaths.Any(path => path.Overlaps(stateBag.RepresentsNode)))
                                  .Where(observer => !observer.IsStore)
                                  .ToList();

                    NotifyObserversAsync(stateBag, relevantObservers);
                }
            });
        }

        public void AddProvider(IStateProvider provider)
        {
            _providers.Add(provider);
        }

        public void AddObserver(IStateObserver observer)
        {
            _observers.TryAdd(observer, observer);
        }

        public void RemoveObserver(IStateObserver observer)
        {
            IStateObserver temp;
            _observers.TryRemove(observer, out temp);
        }

        protected override void DisposeManagedResources()
        {
            // Swaps in an empty bag rather than clearing it, so later lookups find no providers.
            _providers = new ConcurrentBag<IStateProvider>();
            base.DisposeManagedResources();
        }

        private static void NotifyStoreObservers(IStateBag stateBag, IEnumerable<IStateObserver> relevantObservers, bool clientAdjusted, PropertyPath clientAdjustedState, PropertyPath clientRoot)
        {
            foreach (IStateObserver observer in relevantObservers)
            {
                NotifyStoreObserver(stateBag, observer, clientAdjusted, clientAdjustedState, clientRoot);
            }
        }

        /// <summary>
        /// An observer whose path encloses the changed path gets the whole bag. Otherwise it gets
        /// only the smallest overlap of its paths, with the client root added back when there is
        /// one.
        /// </summary>
        private static void NotifyStoreObserver(IStateBag stateBag, IStateObserver observer, bool clientAdjusted, PropertyPath clientAdjustedState, PropertyPath clientRoot)
        {
            // If the observed path is a superset of the provided path we can just provide the bag with the bag with the provided path.
            if (observer.ObservesPaths.Any(path => path.RepresentsSupersetOf(clientAdjustedState)))
            {
                // Copy the data so observers wont interfere with each other by modifying the same bag.
                observer.StateChanged(stateBag.Copy());
            }
            else // The observed path is a subset of the provided path, we get observable subset through the overlapping path.
            {
                // Get smallest overlapping path from observed paths, this prevents stating more data than requested.
                PropertyPath overlappingPath = observer.ObservesPaths.Select(path => path.SmallestOverlap(clientAdjustedState)).Distinct().OrderBy(path => path.Length()).First();


                IStateBag data = clientAdjusted ? stateBag.GetNode(overlappingPath.AddRoot(clientRoot.Path)) : stateBag.GetNode(overlappingPath);

                if (data != null)
                {
                    // Copy the data so observers wont interfere with each other by modifying the same bag.
                    observer.StateChanged(data.Copy());
                }
            }
        }

        /// <summary>
        /// async void: failures from observers are not passed back to the caller.
        /// NotifyObserversAsyncTask holds only the most recent dispatch.
        /// </summary>
        private async void NotifyObserversAsync(IStateBag stateBag, IEnumerable<IStateObserver> relevantObservers)
        {
            // Dispatch all non-store observers.
            NotifyObserversAsyncTask = Task.WhenAll(relevantObservers.Select(o => Task.Run(() => NotifyObserver(stateBag, o))));

            // Awaiting all observers to be notified.
            try
            {
                await NotifyObserversAsyncTask.ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Observer failures are not passed back to the caller.
            }
        }

        /// <summary>
        /// An observer with several overlapping paths gets one callback per distinct path. A subset
        /// with no node in the bag is skipped.
        /// </summary>
        private static void NotifyObserver(IStateBag stateBag, IStateObserver observer)
        {
            foreach (PropertyPath path in observer.ObservesPaths.Where(path => path.Overlaps(stateBag.RepresentsNode)).Distinct())
            {
                // If the observed path is a superset of the provided path we can just provide the bag with the bag with the provided path.
                if (path.RepresentsSupersetOf(stateBag.RepresentsNode))
                {
                    // Copy the data so observers wont interfere with each other by modifying the same bag.
                    observer.StateChanged(stateBag.Copy());
                }
                else // The observed path is a subset of the provided path, we get observable subset through the overlapping path.
                {
                    // Get smallest overlapping path from observed paths, this prevents stating more data than requested.
                    PropertyPath overlappingPath = path.SmallestOverlap(stateBag.RepresentsNode);

                    IStateBag data = stateBag.GetNode(overlappingPath);
                    if (data != null)
                    {
                        // Copy the data so observers wont interfere with each other by modifying the same bag.
                        observer.StateChanged(data.Copy());
                    }
                }
            }
        }
    }
}
