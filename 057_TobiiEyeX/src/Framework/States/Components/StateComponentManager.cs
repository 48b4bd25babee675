/*
 * Routes state reads and writes between a state manager and a pool of competing components, and
 * decides which of those components are active. Components are sorted into provider, observer and
 * ranked-resource pools. Resolve walks a composed component's needed paths, recursively resolving
 * each candidate's own needs, then activates the highest-ranked eligible candidate and adds it to
 * the resolved provider or observer set. GetState builds a state bag from the resolved providers
 * whose paths match the requested path, and SetState sends a written bag to the best-matching
 * resolved observers. Paths whose root starts with a brace are also matched with that root
 * removed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using Tobii.EyeX.Common.LockingStructure;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Framework.States.Components
{
    /// <summary>
    /// The manager registers itself with the state manager, so reads and writes under "component"
    /// come back here and are passed on to the resolved components.
    /// </summary>
    public class StateComponentManager : IStateComponentManager, IStateProvider, IStateGetter, IStateSetter, IStateObserver
    {
        private readonly IStateManager _stateManager;

        /// <summary>
        /// Used as a concurrent set of composed components that resolved successfully; the bool
        /// value is never read.
        /// </summary>
        private readonly ConcurrentDictionary<IComposedStateComponent, bool> _composedComponents = new ConcurrentDictionary<IComposedStateComponent, bool>();

        /// <summary>
        /// Ranked resources are kept apart from competing providers because they never compete:
        /// they are added straight to the resolved providers and are listed whether active or not.
        /// </summary>
        private readonly ConcurrentBag<IRankedResourceComponent> _rankedResourceComponents = new ConcurrentBag<IRankedResourceComponent>();
        private readonly ConcurrentBag<ICompetingStateProvider> _providerComponents = new ConcurrentBag<ICompetingStateProvider>();
        /// <summary>
        /// Concurrent set of the providers GetState chooses from; entries come from resolution,
        /// ranked resources and the built-in manager provider.
        /// </summary>
        private readonly ConcurrentDictionary<IStateProvider, bool> _resolvedProviders = new ConcurrentDictionary<IStateProvider, bool>();

        private readonly ConcurrentBag<ICompetingStateObserver> _observerComponents = new ConcurrentBag<ICompetingStateObserver>();
        /// <summary>
        /// Concurrent set of the observers SetState notifies, keyed and valued by the same
        /// instance.
        /// </summary>
        private readonly ConcurrentDictionary<IStateObserver, IStateObserver> _resolvedObservers = new ConcurrentDictionary<IStateObserver, IStateObserver>();

        /// <summary>
        /// GetState takes a read lock and SetState a write lock on the path involved.
        /// </summary>
        private readonly LockingStructure<OverlapBlockingPath> _pathLocks = new LockingStructure<OverlapBlockingPath>();

	    /// <summary>
	    /// Built-in provider that answers "component.manager" with the manager instance itself, so
	    /// components can reach the manager through ordinary state reads.
	    /// </summary>
	    private class ThisProvider : IRankedResourceComponent, IRankedStateComponent, IStateProvider, IStateGetter
	    {
		    private readonly IStateComponentManager _stateComponentManager;

			public ThisProvider(IStateComponentManager stateComponentManager)
			{
				_stateComponentManager = stateComponentManager;
			}
		    /// <summary>
		    /// The requested path is ignored: the bag is always built at "component.manager" and
		    /// holds the manager as its value.
		    /// </summary>
		    public Task<IStateBag> GetState(PropertyPath pathToState)
		    {
			    return Task.FromResult((IStateBag) StateBag.CreateForValue(new PropertyPath("component.manager"), _stateComponentManager));
		    }

		    private static readonly IEnumerable<PropertyPath> _providesPaths = new List<PropertyPath> { new PropertyPath("component.manager") };
		    public IEnumerable<PropertyPath> ProvidesPaths => _providesPaths;
		    /// <summary>
		    /// The fixed rank of 2000 decides this provider's place when other providers match at
		    /// the same path length.
		    /// </summary>
		    public int Rank => 2000;
		    
	    }

		/// <summary>
		/// Shared by ProvidesPaths and ObservesPaths, so the manager both provides and observes the
		/// whole "component" subtree.
		/// </summary>
		private static readonly IEnumerable<PropertyPath> ComponentPath = new List<PropertyPath> { new PropertyPath("component") };

        public StateComponentManager(IStateManager stateManager)
        {
            _stateManager = stateManager;
			// The built-in provider is seeded before registration with the state manager, so
			// "component.manager" can be read as soon as the manager exists.
			_resolvedProviders.TryAdd(new ThisProvider(this), true);
            _stateManager.AddProvider(this);
            _stateManager.AddObserver(this);
        }

        public IEnumerable<PropertyPath> ProvidesPaths => ComponentPath;

        public IEnumerable<PropertyPath> ObservesPaths => ComponentPath;
        /// <summary>
        /// Reported as a store to the state manager.
        /// </summary>
        public bool IsStore => true;

        /// <summary>
        /// The task from SetState is not awaited, so this returns before observers have been
        /// notified.
        /// </summary>
        public void StateChanged(IStateBag stateBag)
        {
            SetState(stateBag);
        }

        /// <summary>
        /// Picks one provider for each matching path length and merges their results. The longest
        /// match, if it covers the request, supplies the base bag, and each shorter match is
        /// grafted into it at its own node. Returns null when nothing matches or every queried
        /// provider returns null.
        /// </summary>
        public async Task<IStateBag> GetState(PropertyPath pathToState)
        {
            using (_pathLocks.AquireReadLock(pathToState))
            {
                // Paths containing ".composed." are answered from the composed-component set and
                // never reach the providers.
                if (pathToState.Path.Contains(".composed."))
                {
                    var composed = GetComposedComponent(pathToState);
                    return StateBag.CreateForValue(pathToState, composed);
                }

                bool attemptToSearchClientOnly = false;
                PropertyPath clientOnlyStatePath = pathToState;
                PropertyPath clientRoot = null;
                // A path whose text starts with "{" is client-rooted; its root is split off so
                // that providers for the client-independent path can also match.
                if (pathToState.Path.StartsWith("{"))
                {
                    attemptToSearchClientOnly = true;
                    clientOnlyStatePath = pathToState.DropRoot();
                    clientRoot = pathToState.Root();
                }

                // Client-independent matches carry no rank bonus and keep their full path length.
                var matchingProviders = _resolvedProviders.Select(kvp => kvp.Key)
                    .SelectMany(provider => provider.ProvidesPaths.Where(path => path.RepresentsSupersetOf(clientOnlyStatePath)).Select(path => new { provider, path, length = path.Length(), addToRank = 0.0 })).ToList();

                if (attemptToSearchClientOnly)
                {
                    // Matches on the full client-rooted path count one segment less and get a
                    // 10,000,000 bonus. For "{c}.a.b", a provider of "{c}.a.b" then falls into the
                    // same length group as a provider of "a.b" and outranks it, whatever the
                    // ranks.
                    var providerForExactPaths = _resolvedProviders.Select(kvp => kvp.Key)
                        .SelectMany(provider => provider.ProvidesPaths.Where(path => path.RepresentsSupersetOf(pathToState)).Select(path => new { provider, path, length = path.Length() - 1, addToRank = 10000000.0 }));

                    matchingProviders = matchingProviders.Concat(providerForExactPaths).ToList();
                }

                // One provider is kept per distinct length, the one with the highest rank plus
                // bonus, and the list runs from longest to shortest. Each resolved provider must
                // implement IRankedStateComponent, or the cast throws.
                var providersForPath = matchingProviders.OrderByDescending(pathAndProviderAndLength => pathAndProviderAndLength.length)
                    .GroupBy(pathAndProviderAndLength => pathAndProviderAndLength.length)
                    .Select(group => group
                    .OrderByDescending(pathAndProviderAndLength => ((IRankedStateComponent)pathAndProviderAndLength.provider).Rank + pathAndProviderAndLength.addToRank).First()).ToList();

                var provider = providersForPath.FirstOrDefault();
                if (provider == null) return null;

                // The first entry is used as the base bag unless its path is a strict subset of
                // the request; otherwise every entry is queried as a subset.
                bool hasRootProvider = !provider.path.RepresentsStrictSubsetOf(clientOnlyStatePath);
                bool rootIsNull = false;
                IStateBag stateBag = null;
                if (hasRootProvider)
                {
	                stateBag = await provider.provider.GetState(pathToState).ConfigureAwait(false);
	            }

	            IStateBag constructingState;
	            // Without a base bag, an empty bag is built at the requested path only when some
	            // other provider is left to fill it; otherwise the read returns null.
	            if (stateBag != null) constructingState = stateBag.Copy();
				else if (providersForPath.Count > (hasRootProvider ? 1 : 0))
				{
					constructingState = StateBag.CreateEmpty(pathToState);
					rootIsNull = true;
				}
				else return null;
                

                // Tracks whether any grafted provider returned data, so that an empty shell built
                // for a missing base is never returned.
                var allSubsetsAreNull = true;
                // The remaining providers are queried in parallel. Client-independent paths get
                // the client root back, and a provider whose path covers the whole request is
                // asked for the request path itself.
                foreach (var set in (await
                    Task.WhenAll(providersForPath.Skip(hasRootProvider ? 1 : 0)
                        .Select(providerForPath => new
                        {
                            providerForPath.provider,
                            path = attemptToSearchClientOnly && providerForPath.addToRank == 0.0 ? providerForPath.path.AddRoot(clientRoot.Path) : providerForPath.path
                        }).Select(providerForPath => new
                        {
                            providerForPath.provider,
                            path = providerForPath.path.RepresentsSupersetOf(pathToState) ? pathToState : providerForPath.path
                        })
                        .Select(providerForPath => providerForPath.provider.GetState(providerForPath.path))).ConfigureAwait(false))
                        .Where(set => set != null))
                {
                    // Each sub-result is deep-copied under its leaf name before being set at its
                    // node, so later changes to the providers' data do not reach the returned bag.
                    var newSet = new StateBag(set.RepresentsNode.Leaf(), set.Data.CreateDeepCopy());
                    constructingState.SetNodeAtPath(set.RepresentsNode, newSet);
					allSubsetsAreNull = false;
                }

                // An empty shell with nothing grafted into it reads as missing state.
                if(rootIsNull && allSubsetsAreNull) return null;

                // We don't need to Copy() here becase the
                // resulting IStateBag above is already a deep copy.
                return constructingState;
            }
        }

        /// <summary>
        /// Runs on the thread pool under a write lock on the written path. Each observer is
        /// notified with either the sub-node it overlaps or a copy of the whole bag.
        /// </summary>
        public Task SetState(IStateBag stateBag)
        {
            return Task.Run(() =>
            {
                using (_pathLocks.AquireWriteLock(stateBag.RepresentsNode))
                {
                    bool attemptToSearchClientOnly = false;
                    PropertyPath clientOnlyStatePath = stateBag.RepresentsNode;
                    if (stateBag.RepresentsNode.Path.StartsWith("{"))
                    {
                        attemptToSearchClientOnly = true;
                        clientOnlyStatePath = stateBag.RepresentsNode.DropRoot();
                    }

                    // Each observer is matched on the smallest overlap of its paths with the
                    // written path. Full-path matches get a 0.5 bonus and, on client-rooted writes, count one segment less,
                    // so at equal depth they win over client-only matches. A length of 0 means no
                    // overlap, and that observer is dropped.
                    var matchingObservers = _resolvedObservers.Select(kvp => kvp.Value)
                            .Select(observer =>
                            {
                                // Of all the observer's paths that overlap the write, the shortest
                                // overlap is kept; observers with no overlap get a null path and
                                // are dropped.
                                var smallestOverlap = observer
                                    .ObservesPaths.Where(p => p.Overlaps(stateBag.RepresentsNode))
                                    .Select(p => p.SmallestOverlap(stateBag.RepresentsNode))
                                    .Distinct()
                                    .OrderBy(p => p.Length()).FirstOrDefault();
                                // On client-rooted writes, full-path matches subtract one from
                                // their length, so they line up with the client-only matches from
                                // the next query.
                                return new
                                {
                                    observer,
                                    path = smallestOverlap,
                                    length = smallestOverlap != null ? smallestOverlap.Length() - (attemptToSearchClientOnly ? 1 : 0) : 0,
                                    addToRank = 0.5,
                                };
                            })
                            .Where(component => component.length > 0)
                            .ToList();

                    // Client-rooted writes are matched a second time against the rootless path,
                    // with no bonus, so observers of client-independent paths are also reached.
                    if (attemptToSearchClientOnly)
                    {
                        matchingObservers = matchingObservers.Concat(_resolvedObservers.Select(kvp => kvp.Value)
                            .Select(observer =>
                            {
                                var smallestOverlap = observer
                                    .ObservesPaths.Where(p => p.Overlaps(clientOnlyStatePath))
                                    .Select(p => p.SmallestOverlap(clientOnlyStatePath))
                                    .Distinct()
                                    .OrderBy(p => p.Length()).FirstOrDefault();
                                return new
                                {
                                    observer,
                                    path = smallestOverlap,
                                    length = smallestOverlap != null ? smallestOverlap.Length() : 0,
                                    addToRank = 0.0,
                                };
                            })
                            .Where(component => component.length > 0)).ToList();
                    }

                    // Only one observer is notified per overlap length: the one with the highest
                    // rank plus bonus. The same observer can be notified twice if it wins at two
                    // lengths.
                    var observersForPath = matchingObservers.OrderByDescending(observer => observer.length)
                        .GroupBy(observer => observer.length)
                        .Select(group =>
                            group.OrderByDescending(observer => ((IRankedStateComponent) observer.observer).Rank + observer.addToRank).First())
                        .ToList();

                    foreach (var observerForPath in observersForPath)
                    {
                        // Full-path matches are compared with the full written node and
                        // client-only matches with the rootless node. A strict subset means the
                        // observer only sees its own part of the write.
                        if (observerForPath.path.RepresentsStrictSubsetOf(observerForPath.addToRank > 0 ? stateBag.RepresentsNode : clientOnlyStatePath))
                        {
                            // When the bag has no node at the overlap path, that observer is not
                            // notified.
                            var childStateBag = stateBag.GetNode(observerForPath.path);
                            // We copy() here to so any udpates made by component do not affect real
                            // state used by the UP-server, since we are sending out child path the IStateBags
                            // returned by GetNode will also be updated for all other active providers on the
                            // stateBag
                            if (childStateBag != null) observerForPath.observer.StateChanged(childStateBag.Copy());
                        }
                        else
                        {
                            // We copy() here to so any udpates made by component do not affect real
                            // state used by the UP-server, since we are sending out child path the IStateBags
                            // returned by GetNode will also be updated for all other active providers on the
                            // stateBag
                            observerForPath.observer.StateChanged(stateBag.Copy());
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The trace starts with a "root" entry, and the private overload pushes one entry per
        /// needed path, so detailedResult lists the entries latest first. On failure the root
        /// entry's status is never set to Success and the component is not recorded.
        /// </summary>
        public bool Resolve(IComposedStateComponent component, out IEnumerable<IStateComponentResolveResult> detailedResult)
        {
            var trace = new Stack<IStateComponentResolveResult>();
            var rootResolveResult = new StateComponentResolveResult(new PropertyPath("root"));
            trace.Push(rootResolveResult);

            var successfulExecution = Resolve(component, trace);

            detailedResult = trace;
            
            if (!successfulExecution)
            {
                return false;
            }

            rootResolveResult.Status = StateComponentResolveStatus.Success;

            _composedComponents.TryAdd(component, true);

            return true;
        }

        /// <summary>
        /// Only removes the component from the composed set; components activated during its
        /// resolution are left as they are.
        /// </summary>
        public void UnResolve(IComposedStateComponent component)
        {
            _composedComponents.Remove(component);
        }

        /// <summary>
        /// A component that implements several of the interfaces is registered in each matching
        /// pool. The return value reports whether any interface matched, and null throws.
        /// </summary>
        public bool RegisterComponent(object component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component), "component cannot be null");
            }

            var provider = component as ICompetingStateProvider;
            if (provider != null)
            {
                RegisterProviderComponent(provider);
            }

            var observer = component as ICompetingStateObserver;
            if (observer != null)
            {
                RegisterObserverComponent(observer);
            }
            
            var rankedResource = component as IRankedResourceComponent;
            if(rankedResource != null)
            {
                RegisterResourceComponent(rankedResource);
            }

            return (provider != null || observer != null || rankedResource != null);
        }

        public void RegisterProviderComponent(ICompetingStateProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException(nameof(provider), "provider cannot be null");
            }

            _providerComponents.Add(provider);
        }

        public void RegisterObserverComponent(ICompetingStateObserver setter)
        {
            if (setter == null)
            {
                throw new ArgumentNullException(nameof(setter), "setter cannot be null");
            }

            _observerComponents.Add(setter);
        }

        public void RegisterResourceComponent(IRankedResourceComponent rankedResource)
        {
            if (rankedResource == null)
            {
                throw new ArgumentNullException(nameof(rankedResource), "rankedResource cannot be null");
            }

            _rankedResourceComponents.Add(rankedResource);
            _resolvedProviders.TryAdd(rankedResource, true); //We put it here because IRankedResoureComponents are active right away and over any other providers.
        }

        /// <summary>
        /// Used by GetState for ".composed." paths. If several composed components match, which one
        /// is returned depends on the enumeration order of the concurrent dictionary.
        /// </summary>
        public IComposedStateComponent GetComposedComponent(PropertyPath composedComponentPath)
        {
            return _composedComponents.Select(kvp => kvp.Key)
                .FirstOrDefault(component =>
                    component.ComponentForPaths.Any(path => path.RepresentsSupersetOf(composedComponentPath)));
        }

        /// <summary>
        /// When the query has no brace root, a component path that has one is compared without its
        /// root, so a client-independent query also finds components registered for any client.
        /// </summary>
        public IEnumerable<IComposedStateComponent> GetComposedComponents(PropertyPath composedComponentPath)
        {
            var hasParam = composedComponentPath.Root().Path.StartsWith("{");
            return _composedComponents.Select(kvp => kvp.Key)
                .Where(component =>
                    component.ComponentForPaths.Any(path =>
                    {
                        var tmp = (!hasParam && path.Root().Path.StartsWith("{")) ? path.DropRoot() : path;
                        return tmp.RepresentsSubsetOf(composedComponentPath);
                    }));
        }


        /// <summary>
        /// For each needed path, candidates are gathered, their own needs are resolved depth-first,
        /// eligibility is evaluated, eligible but unneeded active providers are deactivated, and
        /// the highest-ranked eligible candidate is activated. Any failure returns false at once,
        /// and the deactivation queue is not processed.
        /// </summary>
        private bool Resolve(IDependingStateComponent component, Stack<IStateComponentResolveResult> trace)
        {
            // Candidates that pre-evaluate as eligible are queued here and deactivated at the end
            // unless this call activated them for some needed path.
            var deActivationQueue = new List<Tuple<string, ICompetingStateComponent>>();
            var activatedComponents = new List<ICompetingStateComponent>();

            foreach (var neededPath in component.NeedsPaths)
            {
                var resolveResultNode = new StateComponentResolveResult(neededPath);
                trace.Push(resolveResultNode);

                var rootlessPath = neededPath;
                var root = neededPath.Root();
                var rootParam = string.Empty;
                var hasParam = false;

                // The brace root's text, without its braces, is the parameter passed to every
                // eligibility, activation and deactivation call for this path.
                if (root.Path.StartsWith("{"))
                {
                    rootParam = root.Path.Trim('{', '}');
                    rootlessPath = neededPath.DropRoot();
                    hasParam = true;
                }

                var isObserverPath = false;
                // Paths containing ".signal." are resolved from observer components, and every
                // other path from provider components.
                if (neededPath.Path.Contains(".signal."))
                {
                    isObserverPath = true;
                }

                var notLazyResoleProviders = false;
                ProcessedComponent[] suitableComponents;
                if (isObserverPath)
                {
                    // An observer is a candidate when one of its paths covers the needed path, or
                    // its rootless form when the path has a parameter root.
                    suitableComponents = _observerComponents.Where(comp => comp.ObservesPaths.Any(path => path.RepresentsSupersetOf(neededPath)) || (hasParam && comp.ObservesPaths.Any(path => path.RepresentsSupersetOf(rootlessPath)))).Select(comp => new ProcessedComponent
                    {
                        Component = comp,
                        Eligible = false,
                        Paths = comp.ObservesPaths.Where(path => path.RepresentsSupersetOf(neededPath))
                            .Concat(!hasParam ? EmptyPaths : comp.ObservesPaths.Where(path => path.RepresentsSupersetOf(rootlessPath))),
                    }).ToArray();
                }
                else
                {
                    // Providers are chosen when any path merely overlaps, but Paths keeps only
                    // covering paths, so a provider matched by overlap alone can have an empty
                    // Paths list.
                    suitableComponents = _providerComponents.Where(comp => comp.ProvidesPaths.Any(path => path.Overlaps(neededPath)) || (hasParam && comp.ProvidesPaths.Any(path => path.RepresentsSupersetOf(rootlessPath)))).Select(comp => new ProcessedComponent
                    {
                        Component = comp,
                        Eligible = false,
                        Paths= comp.ProvidesPaths.Where(path => path.RepresentsSupersetOf(neededPath))
                            .Concat(!hasParam?EmptyPaths: comp.ProvidesPaths.Where(path => path.RepresentsSupersetOf(rootlessPath))),
                    }).ToArray();
                    // Matching ranked resources are added to the resolved providers straight away;
                    // their presence also lets resolution go on when no competing component
                    // qualifies.
                    foreach (var provider in _rankedResourceComponents.Where(comp => comp.ProvidesPaths.Any(path => path.RepresentsSupersetOf(neededPath) || path.RepresentsSupersetOf(rootlessPath))).OrderByDescending(comp => comp.Rank))
                    {
                        _resolvedProviders.TryAdd(provider, true);
                        notLazyResoleProviders = true;
                    }
                }

                // With no candidate and no ranked resource, this needed path fails resolution.
                if (!suitableComponents.Any() && (!notLazyResoleProviders))
                {
                    resolveResultNode.Status = StateComponentResolveStatus.NoComponentsProvideNeededPaths;
                    return false;
                }

                foreach (var comp in suitableComponents)
                {
                    // A candidate that pre-evaluates as eligible, is inactive, or asks for
                    // re-evaluation first has its own needs resolved, and a failure there fails
                    // this call.
                    var eligibleForPath = comp.Component.PreEvaluateEligibility(rootParam);
                    if (eligibleForPath)
                    {
                        deActivationQueue.Add(Tuple.Create(rootParam, comp.Component));
                    }
                    if (eligibleForPath || !comp.Component.IsActive || comp.Component.NeedsReEvaluation(rootParam))
                    {
                        if (!Resolve(comp.Component, trace)) // May cause recursion!
                        {
                            return false;
                        }
                    }

                    // Eligibility is evaluated after the nested resolve, so it sees the components
                    // that resolve just activated.
                    comp.Eligible = comp.Component.EvaluateEligibility(rootParam, out var evaluationError);
					var evaluationResult = new StateComponentEvaluationResult
                    {
                        Component = comp.Component,
                        Success = comp.Eligible,
	                    Error = evaluationError
					};
                    resolveResultNode.AddEvaluationResult(evaluationResult);
                }

                // Active providers that turned out not eligible are deactivated, unless one of
                // their paths is exactly listed in the NeedsPaths of a resolved depending provider
                // or a composed component.
                var providersToOptimize = suitableComponents.Where(comp => !comp.Eligible && comp.Component.IsActive && comp.Component is ICompetingStateProvider).Select(comp => comp.Component as ICompetingStateProvider).ToList();
                foreach (var provider in providersToOptimize)
                {
                    if (!provider.ProvidesPaths.Any(path =>
                        _resolvedProviders.Select(kvp => kvp.Key).OfType<IDependingStateComponent>()
                            .Concat(_composedComponents.Select(kvp => kvp.Key)).Where(comp => comp != null)
                            .Any(comp => comp.NeedsPaths.Contains(path))))
                    {
                        // A provider leaves the resolved set only when DeActivate reports success
                        // and the provider is then fully inactive.
                        if (provider.DeActivate(rootParam) && !provider.IsActive)
                        {
                            _resolvedProviders.Remove(provider);
                        }
                    }
                }

                var eligibleComponents = suitableComponents.Where(comp => comp.Eligible).ToList();
                if (!eligibleComponents.Any())
                {
                    // When ranked resources cover the path, it counts as resolved without
                    // activating a competing component, and its trace entry keeps its initial
                    // status.
                    if (notLazyResoleProviders) continue;

                    resolveResultNode.Status = StateComponentResolveStatus.NoComponentsEligible;
                   return false;
                }

                // Highest rank wins. A tie is broken by the longest matched path without a
                // parameter root: two rank-5 candidates with "a.b" and "a.b.c" pick the latter,
                // since 3 is greater than 2. A candidate with only parameter-rooted paths scores
                // 0.
                var mostRankedEligibleComponent = eligibleComponents.OrderByDescending(comp => comp.Component.Rank).GroupBy(comp => comp.Component.Rank).Take(1)
                    .Select(group =>
                    {
                        if (group.Count() <= 1) return group.First();
                        return group.OrderByDescending(comp => comp.Paths.Where(path => !path.HasParameterRoot())
                            .Select(path => path.Length()).OrderByDescending(length => length).FirstOrDefault()).First();
                    }).First();

                // Activation uses the same root parameter, and the component then joins the
                // resolved observers or providers so that SetState or GetState can reach it.
                mostRankedEligibleComponent.Component.Activate(rootParam);
                activatedComponents.Add(mostRankedEligibleComponent.Component);
                if (isObserverPath)
                {
                    if (mostRankedEligibleComponent.Component is IStateObserver observerComponent)
                    {
                        _resolvedObservers.TryAdd(observerComponent, observerComponent);
                    }
                }
                else
                {
                    if (mostRankedEligibleComponent.Component is IStateProvider providerComponent)
                    {
                        _resolvedProviders.TryAdd(providerComponent, true);
                    }
                }

                resolveResultNode.Status = StateComponentResolveStatus.Success;
            }

            // A component that pre-evaluated as eligible for one path but was activated for
            // another is kept active.
            foreach (var queued in deActivationQueue.Where(comp => !activatedComponents.Contains(comp.Item2)))
            {
                queued.Item2.DeActivate(queued.Item1);
            }

            return true;
        }

        /// <summary>
        /// Lists every path declared by any provider or ranked resource, whether or not it is
        /// active, with duplicates removed.
        /// </summary>
        public IEnumerable<PropertyPath> GetProvidedPaths()
        {
            return _providerComponents.SelectMany(comp => comp.ProvidesPaths).Concat(_rankedResourceComponents.SelectMany(comp => comp.ProvidesPaths)).Distinct();
        }

        /// <summary>
        /// Ranked resources are always included, because they are never deactivated here.
        /// </summary>
        public IEnumerable<PropertyPath> GetActiveProvidedPaths()
        {
            return _providerComponents.Where(comp => comp.IsActive).SelectMany(comp => comp.ProvidesPaths)
                .Concat(_rankedResourceComponents.SelectMany(comp => comp.ProvidesPaths)).Distinct();
        }

        /// <summary>
        /// Sorted paths, one per line under a header line; with no paths, only the header is
        /// returned.
        /// </summary>
        public string GetProvidedPathsAsString()
        {
            return GetProvidedPaths().ToList().Select(path => path.Path).OrderBy(s => s).Aggregate("All paths provided through StateComponent framework:", (c, n) => c + "\n" + n);
        }

        public string GetActiveProvidedPathsAsString()
        {
            return GetActiveProvidedPaths().ToList().Select(path => path.Path).OrderBy(s => s).Aggregate("All active paths provided through StateComponent framework:", (c, n) => c + "\n" + n);
        }

        /// <summary>
        /// Working record for one candidate during resolution of a single needed path; Paths holds
        /// the candidate's covering paths, used to break rank ties.
        /// </summary>
        private class ProcessedComponent
        {
            public ICompetingStateComponent Component { get; set; }
            public bool Eligible { get; set; }
            public IEnumerable<PropertyPath> Paths { get; set; }
        }

        /// <summary>
        /// Shared empty list used when the needed path has no parameter root, so no rootless
        /// matches are added.
        /// </summary>
        private static readonly IEnumerable<PropertyPath> EmptyPaths = new List<PropertyPath>(0);
    }
}
