using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Tobii.Interaction.Model;
using Tobii.Interaction.Wpf;

namespace Tobii.Interaction
{
    /// <summary>
    /// Tracks interactors created for WPF elements, grouped per top-level element (window), and
    /// answers intersection queries by hit testing each window's visual tree on its own dispatcher.
    /// </summary>
    public class WpfInteractorProvider<TWpfInteractor> : IInteractorProvider
                                                            where TWpfInteractor : WpfInteractor
    {
        public delegate TWpfInteractor CreateInteractorDelegate(FrameworkElement element, WpfInteractorAgent<TWpfInteractor> sender, string id = null);

        #region Protected members (can be overriden by derived WPF specific classes)

        private readonly CreateInteractorDelegate _createInteractor;

        public WpfInteractorProvider(
            CreateInteractorDelegate createInteractor)
        {
            _createInteractor = createInteractor;
        }

        Task<IEnumerable<IInteractor>> IInteractorProvider.FindIntersectingAsync(Query query, CancellationToken cancellationToken)
        {
            return FindIntersectingAsync(query, cancellationToken);
        }

        /// <summary>
        /// Queries every tracked window in parallel, drops windows that returned null, then appends
        /// the interactors deleted since the previous query. The deleted set is cleared under the
        /// lock, so each deletion is reported to exactly one query.
        /// </summary>
        protected virtual async Task<IEnumerable<IInteractor>> FindIntersectingAsync(Query query, CancellationToken cancellationToken)
        {

            IEnumerable<IInteractor> result = (await Task.WhenAll(GetAllTopLevelElements().Select(topLevelElement =>
                                                {
                                                    return FindInteractorsInTopLevelElementAsync(topLevelElement, query, cancellationToken);
                                                }
                                                ))).Where(interactorSet => interactorSet != null)
                              .SelectMany(s => s);

            lock(_interactorDeletionLock)
            {
                if (_deletedInteractors.Any())
                {
                    // ToList copies the set before Clear; a lazy Concat over the live set would be
                    // empty by the time the result is enumerated.
                    result = result.Concat(_deletedInteractors.ToList());
                    _deletedInteractors.Clear();
                }
            }

            return result.ToList();
        }

        public bool TryGet(string id, out IInteractor interactor)
        {
            // The typed lookup result is assigned to the IInteractor out parameter.
            TWpfInteractor wpfInteractor;
            bool found = _wpfInteractors.TryGetValue(id, out wpfInteractor);
            interactor = wpfInteractor;
            return found;
        }

        private IEnumerable<FrameworkElement> GetAllTopLevelElements()
        {
            // Avoid enumerating collection (which is what
            // ConcurrentDictionary.Keys does) since this is not thread safe and risks additions and removals being
            // performed concurrently
            return _topLevelElementRefCounters.Keys.ToArray();
        }

        /// <summary>
        /// Returns an empty set rather than throwing when the window's dispatcher is shutting down
        /// or the invoke fails, so one closed window never fails the whole query.
        /// </summary>
        private async Task<IEnumerable<IInteractor>> FindInteractorsInTopLevelElementAsync(FrameworkElement topLevelElement, Query query, CancellationToken cancellationToken)
        {
            if (topLevelElement.Dispatcher.HasShutdownStarted)
            {
                return new IInteractor[0]; // Return immediately, no need to even call Dispatcher.InvokeAsync(), since it will only throw an OperationCanceledException anyway.
            }

            try // Ignore this huge operation if window is closed.
            {
                Func<IEnumerable<IInteractor>> f = () =>
                {
                    // Rebuilding parent ids and z-order walks the entire visual tree, so it only
                    // runs when an interactor was bound or unbound in this window since the last
                    // query.
                    bool modified;
                    lock (_topLevelElementsWithModifiedInteractorSet)
                    {
                        modified = _topLevelElementsWithModifiedInteractorSet.Remove(topLevelElement);
                    }
                    if (modified)
                    {
                        UpdateInteractorElementRelations(topLevelElement, new ParentInteractorElementContext("_RootId"));
                    }

                    IEnumerable<FrameworkElement> elements;
                    if (!TryFindElementsWithinQueryBounds(topLevelElement, query, out elements))
                    {
                        return null;
                    }

                    // Add interactors for all found interacted objects (having interactor)
                    var interactors = elements.Where(element => element.IsLoaded)
                                              .Select(element => element.GetInteractor() as TWpfInteractor)
                                              .Where(interactor => interactor != null && (interactor.Behaviors.Any() || Wpf.Behaviors.GetIsOccluder(interactor.Element)))
                                              .ToList();

                    var interactorsWithBehavior = _interactorsWithBehavior.GetOrCreateValue(topLevelElement);
                    // Interactors that were reported for this window last time but are not hit now
                    // are still returned, so their updated (for example, no longer visible) state
                    // reaches the caller once.
                    var interactorsWithoutBehavior = new HashSet<TWpfInteractor>(interactorsWithBehavior);
                    interactorsWithoutBehavior.ExceptWith(interactors);
                    // Clear + Add to trigger recountion of entries in ConditionalWeakTable
                    _interactorsWithBehavior.Remove(topLevelElement);
                    _interactorsWithBehavior.Add(topLevelElement, interactors.ToList());

                    // The stored list is copied before this AddRange, so the table holds only the
                    // current hits and not the carried-over ones.
                    interactors.AddRange(interactorsWithoutBehavior);

                    // Update locations and visibility of interactors, both non-null and those that just have lost their interacted element, while inside Dispatcher thread
                    foreach (TWpfInteractor interactor in interactors)
                    {
                        // Update runs inside the dispatcher callback because it reads WPF element
                        // state, which is only accessible on that thread.
                        interactor.Update();
                    }

                    return interactors;
                };
                return await topLevelElement.Dispatcher.InvokeAsync(f, DispatcherPriority.Normal, cancellationToken);
            }
            catch
            {
                // Swallow
            }

            return new IInteractor[0];
        }

        /// <summary>
        /// Passed down the visual-tree walk; children of one interactor share a context, so
        /// CurrentChildZ numbers siblings 0, 1, 2 in visual order.
        /// </summary>
        class ParentInteractorElementContext
        {
            public ParentInteractorElementContext(string parentId)
            {
                ParentId = parentId;
            }
            public string ParentId { get; private set; }
            public int CurrentChildZ { get; set; }
        }

        /// <summary>
        /// Filters based on Query bounds.
        /// </summary>
        private bool TryFindElementsWithinQueryBounds(FrameworkElement topLevelElement, Query query, out IEnumerable<FrameworkElement> elements)
        {
            elements = null;
            // Each early false makes the caller return null, and that null is filtered out of the
            // query result.
            var topSource = PresentationSource.FromVisual(topLevelElement); // Source may be null, especially in unit test environment
            if (topSource == null)
            {
                return false;
            }

            var queryBounds = query?.GetBoundsRect();
            if (queryBounds == null)
            {
                return false;
            }

            var windowRefCounter = GetWindowRefCounter(topLevelElement);
            // A window whose interactors have all been unbound is dropped from tracking here,
            // lazily, on the next query that reaches it.
            if (windowRefCounter.Count == 0)
            {
                WindowRefCounter removedCounter;
                _topLevelElementRefCounters.TryRemove(topLevelElement, out removedCounter);
                return false;
            }

            var windowRect = topLevelElement.GetContentBounds();
            if (!windowRect.IntersectsWith(new Rect(queryBounds.Value.X, queryBounds.Value.Y, queryBounds.Value.Width, queryBounds.Value.Height)))
            {
                return false;
            }

            // The query rectangle is in screen coordinates; only its origin is converted, and
            // width and height are used unscaled in element coordinates.
            var pointOrigin = topLevelElement.PointFromScreen(new Point(queryBounds.Value.X, queryBounds.Value.Y));
            var queryGeometry = new RectangleGeometry(new Rect(pointOrigin, new System.Windows.Size(queryBounds.Value.Width, queryBounds.Value.Height)));

            var intersectedElements = new List<FrameworkElement>();

            // Elements are collected in the filter callback, not the result callback, so the list
            // holds every visible, hit-test-visible element under the geometry in tree order. An
            // element blocked by another element above it is still collected.
            VisualTreeHelper.HitTest(
                topLevelElement,
                (DependencyObject d) => // Filter: If this is null and/or SkipChildren is not specified, the hit-testing engine will iterate and hit-test through all of the visuals in the visual tree
                {
                    var element = d as FrameworkElement;
                    if (element == null)
                    {
                        // Non-FrameworkElement visuals (for example, bare Visuals) are pruned
                        // together with their whole subtree.
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }

                    if (element.Visibility != Visibility.Visible ||
                        element.ActualHeight <= 0 || element.ActualWidth <= 0)
                    {
                        // Not visible -> skip children
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }

                    // Skip detection of invisible geometry that blocks visible elements under
                    if (!element.IsHitTestVisible)
                    {
                        // Not hit test visible -> visible children are still allowed in hit test
                        return HitTestFilterBehavior.ContinueSkipSelf;
                    }

                    // Add to z-order list to later pick results from
                    intersectedElements.Add(element);

                    return HitTestFilterBehavior.Continue;
                },
                (HitTestResult r) => // Result: Will enumerate all possible results.
                {
                    // Continue keeps the engine walking, so the filter above sees every candidate.
                    return HitTestResultBehavior.Continue;
                },
                new GeometryHitTestParameters(queryGeometry));

            elements = intersectedElements;
            return true;
        }
        #endregion

        #region Helper classes

        /// <summary>
        /// Count and InteractorIds are kept in step by the bind and unbind calls; Count is changed
        /// with Interlocked and InteractorIds is replaced with a new list instead of being edited
        /// in place.
        /// </summary>
        class WindowRefCounter
        {
            public int Count;
            public List<string> InteractorIds = new List<string>();
        }

        #endregion

        #region Provider stuff

        private readonly ConcurrentDictionary<string, TWpfInteractor> _wpfInteractors = new ConcurrentDictionary<string, TWpfInteractor>();
        private readonly HashSet<DeletedInteractor> _deletedInteractors = new HashSet<DeletedInteractor>();
        private readonly ConcurrentDictionary<FrameworkElement, WindowRefCounter> _topLevelElementRefCounters = new ConcurrentDictionary<FrameworkElement, WindowRefCounter>();

        // Store TopLevelElements that had their interactor set modified between
        // calls to FindInteractorsInTopLevelElementAsync. This enables us to avoid
        // expensive calls to UpdateInteractorElementRelations when not strictly needed.
        // Especially this is avoided when using window snapshots, where the window
        // state is frozen and no interactors are added or removed.
        private readonly HashSet<FrameworkElement> _topLevelElementsWithModifiedInteractorSet = new HashSet<FrameworkElement>();

        private readonly object _refCountLock = new object();
        private readonly object _interactorDeletionLock = new object();

        private readonly ConditionalWeakTable<FrameworkElement, List<TWpfInteractor>> _interactorsWithBehavior = new ConditionalWeakTable<FrameworkElement, List<TWpfInteractor>>();

        /// <summary>
        /// Gives each interactor its nearest interactor ancestor's id as parent (the root uses
        /// "_RootId") and a z index among its interactor siblings. Plain elements in between are
        /// passed through without changing the context.
        /// </summary>
        private void UpdateInteractorElementRelations(DependencyObject obj, ParentInteractorElementContext parentContext)
        {
            FrameworkElement frameworkElement = obj as FrameworkElement;
            if (frameworkElement != null)
            {
                TWpfInteractor interactor = frameworkElement.GetInteractor() as TWpfInteractor;
                if (interactor != null)
                {
                    interactor.UpdateParentIdAndZ(parentContext.ParentId, parentContext.CurrentChildZ++);
                    // A fresh context restarts z numbering at 0 for the descendants of this
                    // interactor.
                    parentContext = new ParentInteractorElementContext(interactor.Id);
                }
            }

            {
                var children = VisualTreeHelper.GetChildrenCount(obj);
                for (int i = 0; i < children; i++)
                {
                    DependencyObject childObject = VisualTreeHelper.GetChild(obj, i);

                    UpdateInteractorElementRelations(childObject, parentContext);
                }
            }
        }
        #endregion

        #region Reference counting

        // Keep track of the overall reference count per window.
        internal void NotifyInteractorBound(TWpfInteractor interactor)
        {
            // An interactor that is rebound under another window is first removed from whichever
            // window counted it, so it is counted in exactly one window.
            foreach (WindowRefCounter counter in _topLevelElementRefCounters.Values)
            {
                if (counter.InteractorIds.Contains(interactor.Id))
                {
                    Interlocked.Decrement(ref counter.Count);

                    lock (_refCountLock)
                    {
                        // This atomic switch is done to enable lock free iteration over InteractorIds 
                        counter.InteractorIds = new List<string>(counter.InteractorIds);
                        counter.InteractorIds.Remove(interactor.Id);
                    }
                }
            }

            var windowRefCounter = GetWindowRefCounter(interactor.TopLevelElement);
            lock (_refCountLock)
            {
                // This atomic switch is done to enable lock free iteration over InteractorIds 
                windowRefCounter.InteractorIds = new List<string>(windowRefCounter.InteractorIds);
                windowRefCounter.InteractorIds.Add(interactor.Id);
            }
            
            Interlocked.Increment(ref windowRefCounter.Count);

            // Remember to update element relations for this WithTopLevelElement
            lock (_topLevelElementsWithModifiedInteractorSet)
            {
                _topLevelElementsWithModifiedInteractorSet.Add(interactor.TopLevelElement);
            }
        }

        // Keep track of the overall reference count per window.
        internal void NotifyInteractorUnbound(TWpfInteractor interactor)
        {
            var windowRefCounter = GetWindowRefCounter(interactor.TopLevelElement);
            // Only interactors that were counted are queued as deleted; an unbind without a prior
            // bind changes nothing but the modified-window mark.
            if (windowRefCounter.InteractorIds.Contains(interactor.Id))
            {
                Interlocked.Decrement(ref windowRefCounter.Count);

                lock (_refCountLock)
                {
                    // This atomic switch is done to enable lock free iteration over InteractorIds 
                    windowRefCounter.InteractorIds = new List<string>(windowRefCounter.InteractorIds);
                    windowRefCounter.InteractorIds.Remove(interactor.Id);
                }


                // It is vital that all object allocations prior
                // the query thread synchronization point are made with an absent lock
                var deletedInteractor = new DeletedInteractor(interactor);

                // Deleted interactor will be related to all windows
                lock (_interactorDeletionLock)
                {
                    _deletedInteractors.Add(deletedInteractor);
                }
            }

            // Remember to update element relations for this WithTopLevelElement
            lock (_topLevelElementsWithModifiedInteractorSet)
            {
                _topLevelElementsWithModifiedInteractorSet.Add(interactor.TopLevelElement);
            }
        }

        private WindowRefCounter GetWindowRefCounter(FrameworkElement element)
        {
            var key = element;
            WindowRefCounter result;
            if (_topLevelElementRefCounters.TryGetValue(key, out result))
            {
                return result;
            }

            result = new WindowRefCounter();
            // If another thread added a counter first, TryAdd fails and this new instance is
            // returned without being stored, so its counts would be lost.
            _topLevelElementRefCounters.TryAdd(key, result);
            return result;
        }
        #endregion

        #region Provider

        protected internal TWpfInteractor CreateInteractor(FrameworkElement element, WpfInteractorAgent<TWpfInteractor> sender, string id = null)
        {
            TWpfInteractor interactor = _createInteractor(element, sender, id);
            // Ids must be unique per provider; a duplicate id throws instead of replacing the
            // existing interactor.
            if (!_wpfInteractors.TryAdd(interactor.Id, interactor))
            {
                throw new InvalidOperationException("Interactor already added to agent.");
            }

            return interactor;
        }

        protected internal void RemoveInteractor(FrameworkElement element)
        {
            TWpfInteractor interactor = FindInteractor(element);
            if (interactor != null)
            {
                RemoveInteractor(interactor);
            }
        }

        protected internal void RemoveInteractor(TWpfInteractor interactor)
        {
            // Marked deleted and queued before Remove, so the next FindIntersectingAsync reports
            // the deletion even if Remove raises callbacks.
            interactor.SetIsDeleted(true);

            lock (_interactorDeletionLock)
            {
                _deletedInteractors.Add(new DeletedInteractor(interactor));
            }
            interactor.Remove(); // Ensure immediate deletion from app (calls IAux callback)

            TWpfInteractor keepMarkToPreventGcCauseSuddenPeakInInstantaniousGcHeapMemorySize;
            _wpfInteractors.TryRemove(interactor.Id, out keepMarkToPreventGcCauseSuddenPeakInInstantaniousGcHeapMemorySize);
        }
        #endregion

        #region AddInteractorsFor...

        // Called in WPF app thread.
        internal IEnumerable<TWpfInteractor> AddInteractorsFor(IEnumerable<FrameworkElement> elements, WpfInteractorAgent<TWpfInteractor> sender)
        {
            // Create all interactors for the given set of WPF elements, using the right dispatcher thread for each element group
            return Task.WhenAll(from elementGroup in elements.GroupBy(element => element.Dispatcher)
                                select BeginInvokeOnDispatcherWithCheck(elementGroup.Key, () => elementGroup.Select(element => CreateInteractor(element, sender)).ToArray()))
                       .Result
                       .SelectMany(set => set).ToArray();
        }
        #endregion

        #region FindInteractor*

        internal TWpfInteractor FindInteractor(string interactorId)
        {
            TWpfInteractor interactor;
            _wpfInteractors.TryGetValue(interactorId, out interactor);
            return interactor;
        }

        internal TWpfInteractor FindInteractor(FrameworkElement element)
        {
            // Blocks until the element's dispatcher runs the lookup; if the lookup throws
            // ObjectDisposedException or InvalidOperationException, .Result rethrows it wrapped in
            // an AggregateException.
            return BeginInvokeOnDispatcherWithCheck(element.Dispatcher, () => element.GetInteractor() as TWpfInteractor).Result;
        }

        #endregion
                                                                                    
        #region TryInvoke support

        // Safe check if this dispatcher is from another thread. If so, execute operation there. Otherwise execute operation directly.
        protected static Task<TResult> BeginInvokeOnDispatcherWithCheck<TResult>(Dispatcher dispatcher, Func<TResult> operation)
        {
            var source = new TaskCompletionSource<TResult>();
            DispatchWithCheck(dispatcher, () => TryCatchWithTaskCompletionSource(operation, source));
            return source.Task;
        }

        protected static void DispatchWithCheck(Dispatcher dispatcher, Action operation)
        {
            // On the owning thread the operation runs synchronously, so the returned task is
            // already completed; otherwise it is queued with BeginInvoke.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(operation);
            }
            else
            {
                operation();
            }
        }

        protected static void TryCatchWithTaskCompletionSource<TResult>(Func<TResult> operation, TaskCompletionSource<TResult> source)
        {
            // Only these two exception types complete the task with a fault; any other exception
            // leaves the task never completing.
            try
            {
                var result = operation();
                source.SetResult(result);
            }
            catch (ObjectDisposedException e)
            {
                source.SetException(e);
            }
            catch (InvalidOperationException e)
            {
                source.SetException(e);
            }
        }
        #endregion

        internal void Dispose()
        {
            // A snapshot list is iterated because RemoveInteractor removes entries from
            // _wpfInteractors during the loop.
            foreach (TWpfInteractor interactor in _wpfInteractors.Select(kvp => kvp.Value).ToList())
            {
                RemoveInteractor(interactor);
            }
            Clear();
        }

        public void Clear()
        {
            _wpfInteractors.Clear();
            
            // This locks on _interactorDeletionLock, which the other accesses to
            // _deletedInteractors use.
            lock (_interactorDeletionLock)
            {
                _deletedInteractors.Clear();
            }
        }
    }
}
