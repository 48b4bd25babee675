/*
 * Keeps a registry of WPF interactors and answers region queries by hit-testing each tracked
 * top-level element on its own dispatcher thread. Bind and unbind notifications keep a count of
 * interactor ids for each top-level element and flag that element as modified. The next query
 * rebuilds parent ids and Z order for a flagged element before it collects hits and calls Update
 * on them. Deleted interactors wait in a queue until the next query reports them, and then the
 * queue is emptied.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Tobii.EyeX.Client;
using Tobii.EyeX.Model;
using Tobii.EyeX.Wpf;
using Rect = System.Windows.Rect;

namespace Tobii.EyeX
{
    /// <summary>
    /// Generic over the concrete interactor type, so lookups and creation return TWpfInteractor,
    /// while the IInteractorProvider members expose them as IInteractor.
    /// </summary>
    public class WpfInteractorProvider<TWpfInteractor>
        : IInteractorProvider
        where TWpfInteractor : WpfInteractor
    {
        private readonly CreateInteractorDelegate _createInteractor;
        /// <summary>
        /// All live interactors keyed by Id; CreateInteractor adds to it and RemoveInteractor takes
        /// out of it, so ids must be unique.
        /// </summary>
        private readonly ConcurrentDictionary<string, TWpfInteractor> _wpfInteractors = new ConcurrentDictionary<string, TWpfInteractor>();
        /// <summary>
        /// Interactors removed or unbound since the last query, guarded by _interactorDeletionLock;
        /// each is reported in exactly one later query result.
        /// </summary>
        private readonly Dictionary<string, TWpfInteractor> _deletedWpfInteractors = new Dictionary<string, TWpfInteractor>();
        /// <summary>
        /// One counter per top-level element that has had an interactor bound; an entry whose count
        /// reaches zero is dropped on the next query.
        /// </summary>
        private readonly ConcurrentDictionary<FrameworkElement, WindowRefCounter> _topLevelElementRefCounters = new ConcurrentDictionary<FrameworkElement, WindowRefCounter>();
        /// <summary>
        /// Top-level elements whose interactor set changed since their last query; guarded by
        /// locking the set itself.
        /// </summary>
        private readonly HashSet<FrameworkElement> _topLevelElementsWithModifiedInteractorSet = new HashSet<FrameworkElement>();

        /// <summary>
        /// Guards replacement of WindowRefCounter.InteractorIds; Count itself is changed with
        /// Interlocked instead.
        /// </summary>
        private readonly object _refCountLock = new object();
        private readonly object _interactorDeletionLock = new object();
        private readonly object _interactorsWithBehaviorLock = new object();
        /// <summary>
        /// Interactors hit on the previous query, across all windows; the field is reassigned with
        /// a new list under its lock, never edited in place.
        /// </summary>
        private List<TWpfInteractor> _interactorsWithBehavior = new List<TWpfInteractor>();

        public WpfInteractorProvider(CreateInteractorDelegate createInteractor)
        {
            _createInteractor = createInteractor;
        }

        Task<IEnumerable<IInteractor>> IInteractorProvider.FindIntersectingAsync(Query query, CancellationToken cancellationToken)
        {
            // Explicit interface implementation forwarding to the protected virtual overload so
            // subclasses can change query behavior.
            return FindIntersectingAsync(query, cancellationToken);
        }

        protected virtual async Task<IEnumerable<IInteractor>> FindIntersectingAsync(Query query, CancellationToken cancellationToken)
        {
            // Queries every tracked top-level element at once; each task completes on that
            // element's dispatcher.
            var elementSets = await Task.WhenAll(GetAllTopLevelElements().Select(topLevelElement => FindInteractorsInTopLevelElementAsync(topLevelElement, query, cancellationToken))).ConfigureAwait(false);

            // Null entries come from windows outside the query bounds or not shown, and are
            // dropped here.
            var result =
                elementSets
                .Where(interactorSet => interactorSet != null)
                .SelectMany(s => s);

            lock (_interactorDeletionLock)
            {
                if (_deletedWpfInteractors.Any())
                {
                    result = result.Concat(_deletedWpfInteractors.Values.ToList());
                    _deletedWpfInteractors.Clear();
                }
            }

            return result.ToList();
        }

        public bool TryGet(string id, out IInteractor interactor)
        {
            // The ConcurrentDictionary is passed as a non-generic IDictionary to the shared
            // helper, which fills the IInteractor out parameter.
            return DictionaryExtensions.TryGetValue((IDictionary)_wpfInteractors, id, out interactor);
        }

        private IEnumerable<FrameworkElement> GetAllTopLevelElements()
        {
            // Returns a snapshot array so entries removed during a query do not disturb the
            // enumeration.
            return _topLevelElementRefCounters.Keys.ToArray();
        }

        private async Task<IEnumerable<IInteractor>> FindInteractorsInTopLevelElementAsync(FrameworkElement topLevelElement, Query query, CancellationToken cancellationToken)
        {
            // A dispatcher that is shutting down can no longer run work, so that window
            // contributes no interactors.
            if (topLevelElement.Dispatcher.HasShutdownStarted)
            {
                return new IInteractor[0];
            }

            // Runs on the window's UI thread, where the visual tree, IsLoaded and interactor state
            // can be read.
            Func<IEnumerable<IInteractor>> dispatcherOperation = () =>
            {
                bool modified;
                lock (_topLevelElementsWithModifiedInteractorSet)
                {
                    // Remove clears the flag and reports whether it was set, so the tree walk runs
                    // only once per change.
                    modified = _topLevelElementsWithModifiedInteractorSet.Remove(topLevelElement);
                }
                if (modified)
                {
                    // A fresh root context starts Z numbering at 0 for the top-level interactors
                    // of this window.
                    UpdateInteractorElementRelations(topLevelElement, new ParentInteractorElementContext("_RootId"));
                }

                IEnumerable<FrameworkElement> elements;
                if (!TryFindElementsWithinQueryBounds(topLevelElement, query, out elements))
                {
                    return null;
                }

                // Keeps only loaded elements whose interactor has behaviors or whose element is an
                // occluder.
                var interactors = elements.Where(element => element.IsLoaded).Select(element => element.GetInteractor() as TWpfInteractor).
                                          Where(interactor => interactor != null && (interactor.Behaviors.Any() || interactor.Element.GetIsOccluder())).
                                          ToList();

                // Interactors that carried behaviors on the previous pass but are no longer hit
                // are appended, so Update runs on them once more and the tracker receives their
                // current state. This window's entries in the list are then replaced with only
                // this pass's hits.
                List<TWpfInteractor> tmp;
                lock (_interactorsWithBehaviorLock)
                {
                    // Example: previous hits A and B, current hits B and C; tmp becomes {A}, the
                    // list keeps B and C for this window, and A is still updated once.
                    tmp = _interactorsWithBehavior.Where(i => i.TopLevelElement == topLevelElement).Except(interactors).ToList();
                    _interactorsWithBehavior = _interactorsWithBehavior.Where(i => i.TopLevelElement != topLevelElement).Concat(interactors).ToList();
                }
                interactors.AddRange(tmp);

                foreach (var interactor in interactors)
                {
                    interactor.Update();
                }

                return interactors;
            };

            try
            {
                // Cancelling the token or an exception in the operation ends up in the catch below
                // and yields an empty set.
                return (await topLevelElement.Dispatcher.InvokeAsync(dispatcherOperation, DispatcherPriority.Normal, cancellationToken));
            }
            catch
            {
                // ignored
            }

            return new IInteractor[0];
        }

        private bool TryFindElementsWithinQueryBounds(FrameworkElement topLevelElement, Query query, out IEnumerable<FrameworkElement> elements)
        {
            elements = null;
            // An element with no presentation source is not shown on a display, so it cannot be
            // hit-tested.
            if (PresentationSource.FromVisual(topLevelElement) == null)
            {
                return false;
            }

            var bounds = query.GetBoundsRect();
            if (bounds == null)
            {
                return false;
            }

            // A window seen for the first time gets a counter here; with count 0 it is removed
            // again right away.
            var refCounter = GetWindowRefCounter(topLevelElement);
            if (refCounter.Count == 0)
            {
                _topLevelElementRefCounters.Remove(topLevelElement);
                return false;
            }

            var topLevelElementBounds = topLevelElement.GetContentBounds();

            // Cheap rejection: the window's content bounds must overlap the query rectangle before
            // walking its tree.
            if (!topLevelElementBounds.IntersectsWith(new Rect(bounds.Value.X, bounds.Value.Y, bounds.Value.Width, bounds.Value.Height)))
            {
                return false;
            }

            // Only the origin is converted from screen space into the window's coordinates; width
            // and height are used as given.
            var topLevelBoundsOrigin = topLevelElement.PointFromScreen(new Point(bounds.Value.X, bounds.Value.Y));
            var relativeBounds = new Rect(topLevelBoundsOrigin, new Size(bounds.Value.Width, bounds.Value.Height));
            var intersectedElements = new List<FrameworkElement>();

            // Elements are collected in the filter callback, in visual-tree order; the result
            // callback just keeps the walk going.
            VisualTreeHelper.HitTest(
                topLevelElement,
                d =>
                {
                    var element = d as FrameworkElement;
                    // Non-FrameworkElement visuals are skipped together with their whole subtree.
                    if (element == null)
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                    if (element.Visibility != Visibility.Visible)
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                    if (element.ActualHeight <= 0 || element.ActualWidth <= 0)
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

                    // A non-hit-testable element is left out, but its children are still visited.
                    if (!element.IsHitTestVisible)
                        return HitTestFilterBehavior.ContinueSkipSelf;

                    intersectedElements.Add(element);

                    return HitTestFilterBehavior.Continue;
                },
                r => HitTestResultBehavior.Continue,
                new GeometryHitTestParameters(new RectangleGeometry(relativeBounds))
            );

            elements = intersectedElements;
            return true;
        }

        private WindowRefCounter GetWindowRefCounter(FrameworkElement element)
        {
            WindowRefCounter refCounter;
            // Returns the existing counter, or creates and registers a new one.
            if (_topLevelElementRefCounters.TryGetValue(element, out refCounter))
            {
                return refCounter;
            }

            refCounter = new WindowRefCounter();
            _topLevelElementRefCounters.TryAdd(element, refCounter);
            return refCounter;
        }

        /// <summary>
        /// Depth-first walk that gives each interactor the id of its nearest ancestor interactor
        /// and a Z equal to its order among that ancestor's interactor descendants. Example: a
        /// window with interactors A then B, and C inside A, gives A ("_RootId", 0), B ("_RootId",
        /// 1) and C (A.Id, 0).
        /// </summary>
        private void UpdateInteractorElementRelations(DependencyObject obj, ParentInteractorElementContext parentContext)
        {
            var element = obj as FrameworkElement;
            if (element != null)
            {
                var interactor = element.GetInteractor() as TWpfInteractor;
                if (interactor != null)
                {
                    interactor.UpdateParentIdAndZ(parentContext.ParentId, parentContext.CurrentChildZ++);
                    // Only an interactor opens a new context; plain elements pass the same object
                    // on, so their interactors count as siblings that share one Z sequence.
                    parentContext = new ParentInteractorElementContext(interactor.Id);
                }
            }

            var numberOfChildren = VisualTreeHelper.GetChildrenCount(obj);
            for (int i = 0; i < numberOfChildren; ++i)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                UpdateInteractorElementRelations(child, parentContext);
            }
        }

        internal void NotifyInteractorBound(TWpfInteractor interactor)
        {
            // An interactor bound again may now sit in another window, so its id is first removed
            // from every counter that still holds it.
            foreach (var windowRefCounter in _topLevelElementRefCounters.Values)
            {
                if (!windowRefCounter.InteractorIds.Contains(interactor.Id))
                    continue;
                Interlocked.Decrement(ref windowRefCounter.Count);
                lock (_refCountLock)
                {
                    // Copy-on-write: a new list is edited and swapped in, so reads through
                    // Contains without a lock never see a list being changed.
                    windowRefCounter.InteractorIds = new List<string>(windowRefCounter.InteractorIds);
                    windowRefCounter.InteractorIds.Remove(interactor.Id);
                }
            }

            var refCounter = GetWindowRefCounter(interactor.TopLevelElement);
            lock (_refCountLock)
            {
                refCounter.InteractorIds = new List<string>(refCounter.InteractorIds);
                refCounter.InteractorIds.Add(interactor.Id);
            }
            Interlocked.Increment(ref refCounter.Count);

            lock (_topLevelElementsWithModifiedInteractorSet)
            {
                // Marks the window so the next query recomputes parent ids and Z order.
                _topLevelElementsWithModifiedInteractorSet.Add(interactor.TopLevelElement);
            }
        }
        internal void NotifyInteractorUnbound(TWpfInteractor interactor)
        {
            var refCounter = GetWindowRefCounter(interactor.TopLevelElement);
            // Only an interactor counted for this window is decremented and queued as deleted; the
            // window is marked modified either way.
            if (refCounter.InteractorIds.Contains(interactor.Id))
            {
                Interlocked.Decrement(ref refCounter.Count);
                lock (_refCountLock)
                {
                    refCounter.InteractorIds = new List<string>(refCounter.InteractorIds);
                    refCounter.InteractorIds.Remove(interactor.Id);
                }

                lock (_interactorDeletionLock)
                {
                    if (!_deletedWpfInteractors.ContainsKey(interactor.Id))
                    {
                        // Queued so the next FindIntersectingAsync reports the interactor one last
                        // time.
                        _deletedWpfInteractors.Add(interactor.Id, interactor);
                    }
                }
            }

            lock (_topLevelElementsWithModifiedInteractorSet)
            {
                _topLevelElementsWithModifiedInteractorSet.Add(interactor.TopLevelElement);
            }
        }

        protected internal TWpfInteractor CreateInteractor(FrameworkElement element, WpfInteractorAgent<TWpfInteractor> sender, String id = null)
        {
            // The delegate builds the interactor; the id may be null, in which case it chooses
            // one.
            var interactor = _createInteractor(element, sender, id);
            if (!_wpfInteractors.TryAdd(interactor.Id, interactor))
            {
                // A duplicate Id throws instead of overwriting the existing interactor.
                throw new InvalidOperationException("Interactor already added to agent.");
            }

            return interactor;
        }

        protected internal void RemoveInteractor(TWpfInteractor interactor)
        {
            // Flagged deleted and queued before Remove and before leaving the registry, so the
            // next query still returns it.
            interactor.SetIsDeleted(true);

            TWpfInteractor removedInteractor;

            lock (_interactorDeletionLock)
            {
                if (!_deletedWpfInteractors.ContainsKey(interactor.Id))
                {
                    _deletedWpfInteractors.Add(interactor.Id, interactor);
                }

            }
            interactor.Remove();

            if (!_wpfInteractors.TryRemove(interactor.Id, out removedInteractor))
            {
                Console.WriteLine("Failed to remove interactor from collection!");
            }
        }

        internal IEnumerable<TWpfInteractor> AddInteractorsFor(IEnumerable<FrameworkElement> elements, WpfInteractorAgent<TWpfInteractor> sender)
        {
            // Grouped by dispatcher so each group's interactors are created on the thread that
            // owns those elements.
            var buckets = elements.GroupBy(element => element.Dispatcher);

            var sets = Task.WhenAll(
                buckets.Select(elementGroup =>
                {
                    return BeginInvokeOnDispatcherWithCheck(elementGroup.Key, () =>
                        elementGroup.Select(element => CreateInteractor(element, sender))
                        .ToArray());
                })).Result;

            var interactors = sets.SelectMany(set => set).ToArray();

            return interactors;
        }

        internal TWpfInteractor FindInteractor(string interactorId)
        {
            TWpfInteractor interactor;
            // Returns null when no interactor has that id.
            _wpfInteractors.TryGetValue(interactorId, out interactor);
            return interactor;
        }

        internal TWpfInteractor FindInteractor(FrameworkElement element)
        {
            // Blocks until the element's dispatcher has read the interactor; null if the element
            // has none of this type.
            return (BeginInvokeOnDispatcherWithCheck(element.Dispatcher, () => element.GetInteractor() as TWpfInteractor).Result);
        }

        protected static Task<TResult> BeginInvokeOnDispatcherWithCheck<TResult>(Dispatcher dispatcher, Func<TResult> operation)
        {
            // The TaskCompletionSource bridges the dispatcher callback to a Task, whether the work
            // runs inline or is queued.
            var source = new TaskCompletionSource<TResult>();

            DispatchWithCheck(dispatcher, () => TryCatchWithTaskCompletionSource(operation, source));

            return source.Task;
        }

        protected static void DispatchWithCheck(Dispatcher dispatcher, Action operation)
        {
            // Runs synchronously when already on the dispatcher's thread; otherwise queues it
            // asynchronously.
            if (!dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(operation);
                return;
            }
            operation();
        }

        protected static void TryCatchWithTaskCompletionSource<TResult>(Func<TResult> operation, TaskCompletionSource<TResult> source)
        {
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

        internal void Dispose()
        {
            // Copies the values first, because RemoveInteractor removes entries from the same
            // dictionary during the loop.
            var interactors = _wpfInteractors.Select(kvp => kvp.Value).ToList();
            foreach (var wpfInteractor in interactors)
            {
                RemoveInteractor(wpfInteractor);
            }
            // Clear also empties the deletion queue, so these removals are not reported to a later
            // query.
            Clear();
        }

        public void Clear()
        {
            // Top-level counters and the behavior list are left as they are.
            _wpfInteractors.Clear();
            lock (_interactorDeletionLock)
            {
                _deletedWpfInteractors.Clear();
            }
        }

        /// <summary>
        /// Shared by sibling calls in UpdateInteractorElementRelations; CurrentChildZ starts at 0
        /// and counts up with each interactor found under ParentId.
        /// </summary>
        private class ParentInteractorElementContext
        {
            public ParentInteractorElementContext(string parentId)
            {
                ParentId = parentId;
            }

            public string ParentId { get; private set; }
            public int CurrentChildZ { get; set; }
        }

        private class WindowRefCounter
        {
            /// <summary>
            /// A field rather than a property, so Interlocked can take it by ref.
            /// </summary>
            public int Count;
            /// <summary>
            /// Replaced as a whole under _refCountLock and never edited after it is published.
            /// </summary>
            public List<string> InteractorIds = new List<string>();
        }

        /// <summary>
        /// Factory that NotifyInteractor-independent creation goes through; id may be null.
        /// </summary>
        public delegate TWpfInteractor CreateInteractorDelegate(
            FrameworkElement element,
            WpfInteractorAgent<TWpfInteractor> sender,
            String id = null);
    }
}
