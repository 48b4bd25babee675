/*
 * Sits between the client broker and the next agent and splits each query by process. It converts
 * a rectangular query area to pixels and asks every process locator which processes and windows
 * lie in it. It merges those results under a lock, then sends each process its own copy of the
 * query holding only that process's window ids. Incoming snapshots pass through
 * TopLevelWindowManager before being propagated. Removed windows and vanished Metro windows
 * produce deleting snapshots, and a vanished Metro window also switches on snapshot discarding
 * until a 100 ms timer fires. The constructor also registers a "status.windows" state built from
 * the cached windows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using Tobii.EyeX.Brokering.Agents;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Windows;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Mediation
{
    public class Mediator : PropagatingServerInteractionAgentBase, IQueriedWindowIdsProvider
    {
        #region fields

        /// <summary>
        /// Guards _processIdsWindowIds, which HandleQuery replaces and LastQueriedWindowIds reads.
        /// </summary>
        private readonly object _lock = new object();

        // relations of the processes with the QueriedWindowIds
        private Dictionary<string, List<ulong>> _processIdsWindowIds = new Dictionary<string, List<ulong>>();

        private readonly IEnumerable<IProcessLocator> _processLocators;
        private readonly TopLevelWindowManager _topLevelWindowManager;
        private readonly ISpaceChanger _spaceChanger;
        /// <summary>
        /// A 100 ms timer that acts as one-shot: OnMetroWindowDisappear starts it and the first
        /// Elapsed stops it.
        /// </summary>
        private readonly Timer _discardMetroSnapshotsTimer;
        private readonly IWindowManager _windowManager;

        #endregion

        #region contructor

        /// <summary>
        /// The base agent is the one resolved for ClientAgentBroker.
        /// </summary>
        public Mediator(
            Func<Type, IInteractionAgent> interactorAgentResolver,
            IEnumerable<IProcessLocator> processLocators,
            IWindowManager windowManager,
            IStateManager stateManager,
            ICachedWindowsLocator cachedWindowsLocator,
            ISpaceChanger spaceChanger)
            : base(interactorAgentResolver(typeof(ClientAgentBroker)))
        {
            _processLocators = processLocators;
            _spaceChanger = spaceChanger;
            _topLevelWindowManager = new TopLevelWindowManager(windowManager, spaceChanger);

            windowManager.MetroWindowDisappeared(OnMetroWindowDisappear);
            windowManager.WindowRemoved(OnWindowRemoved);

            _windowManager = windowManager;

            _discardMetroSnapshotsTimer = new Timer(100);
            _discardMetroSnapshotsTimer.Elapsed += OnMetroDiscardTimerElapsed;

            // The callback rebuilds the state from cachedWindowsLocator each time it runs. The
            // second callback ignores its argument.
            var stateHandler = new SimpleStateHandler(stateManager, "status.windows",
                 (path) =>
                 {
                     var windows = cachedWindowsLocator.CachedWindows.ToArray();
                     if (!windows.Any())
                     {
                         // no windows
                         return Task.FromResult<IStateBag>(StateBag.CreateEmpty(path));
                     }

                     // all windows
                     var windowsCollection = new MutablePropertyBag();
                     foreach (var windowInfo in windows)
                     {
                         // A virtual window is listed only if the window manager maps it to a
                         // virtual id. Otherwise it is left out of the state.
                         if (IsVirtualWindow(windowInfo.hwnd))
                         {
                             if (windowManager.TryGetVirtualWindowIdByShotgunId(windowInfo.hwnd, out var virtualWindowId))
                             {
                                 var wrapper = new VirtualWindowWrapper(windowInfo, virtualWindowId);
                                 windowsCollection.CreateProperty(wrapper.Hwnd.ToString(), wrapper.ConvertToPropertyBag());
                             }
                         }
                         else
                         {
                             var wrapper = new WindowInfoWrapper(windowInfo);
                             windowsCollection.CreateProperty(wrapper.Hwnd.ToString(), wrapper.ConvertToPropertyBag());
                         }
                     }

                     return Task.FromResult<IStateBag>(StateBag.CreateForValue(path, windowsCollection));
                 },
                 (_) => { });
        }

        /// <summary>
        /// Calls base.OnInteractorsUpdated directly, so the deleting snapshot skips this class's
        /// override and ProcessSnapshot.
        /// </summary>
        private void OnWindowRemoved(string windowId)
        {
            var snapshot = _topLevelWindowManager.CreateDeletingSnapshot(windowId);
            base.OnInteractorsUpdated(snapshot);
        }

        public IEnumerable<ulong> LastQueriedWindowIds
        {
            get
            {
                // The ids are copied under the lock and returned afterward, so a later HandleQuery
                // cannot change what the caller enumerates. The same window id can appear more
                // than once if it is listed under several processes.
                var result = new List<ulong>();

                lock (_lock)
                {
                    foreach (var windows in _processIdsWindowIds.Values)
                    {
                        result.AddRange(windows);
                    }
                }

                return result;
            }
        }
        #endregion

        #region Overrides

        public override void HandleQuery(IQuery sourceQuery)
        {
            lock (_lock)
            {
                // A fresh map for every query. If the bounds are not a rectangle or the locators
                // fail, it stays empty and no query is propagated.
                _processIdsWindowIds = new Dictionary<string, List<ulong>>();

                try
                {
                    var queryBounds = sourceQuery.Bounds;
                    if (queryBounds.BoundsType == BoundsType.Rectangle)
                    {
                        // Locators take a pixel-space left, top, width and height, so the query
                        // rectangle is converted first.
                        Rectangle clientQueryArea = _spaceChanger.ToPixelSpace(queryBounds.ToRectangleNoTypeCheck());

                        foreach (var processLocator in _processLocators)
                        {
                            var result = processLocator.FindProcesses(clientQueryArea.Left, clientQueryArea.Top, clientQueryArea.Width, clientQueryArea.Height);
                            // Merges results across locators. A process reported by several
                            // locators ends up with the union of their window ids.
                            _processIdsWindowIds.Insert(result);
                        }
                    }
                }
                catch (InvalidQueryException) // Do not wrap this type of exception
                {
                    // InvalidQueryException propagates to the caller. Any other failure is logged,
                    // and propagation continues with whatever the locators had already added.
                    throw;
                }
                catch (Exception exc)
                {
                    this.LogWarning("Mediator handle query error", exc);
                }

                // Build new queries, one per process containing the relevant windows, and propagate those to our neighbors.
                try
                {
                    var queryImplementation = sourceQuery as Query;

                    foreach (var pair in _processIdsWindowIds)
                    {
                        var process = pair.Key;
                        var windowIds = new List<string>();
                        foreach (var windowId in pair.Value)
                        {
                            // Virtual ids are translated to the window manager's string id, and
                            // unmapped ones are dropped. The query is still sent even if every id
                            // was dropped.
                            if (IsVirtualWindow(windowId))
                            {
                                if (_windowManager.TryGetVirtualWindowIdByShotgunId(windowId, out var virtualWindowId))
                                {
                                    windowIds.Add(virtualWindowId);
                                }
                            }
                            else
                            {
                                windowIds.Add(windowId.ToString());
                            }
                        }

                        // Each process gets its own deep copy, so setting ProcessId and WindowIds
                        // does not touch the source query or other processes' copies.
                        Query allTargetedWindowsQuery = queryImplementation != null ? queryImplementation.CreateDeepCopy() : Query.Create(sourceQuery.CreateDeepCopy());

                        allTargetedWindowsQuery.ProcessId = process;
                        allTargetedWindowsQuery.WindowIds = windowIds;

                        // The next agent is called while _lock is still held.
                        NextAgent.HandleQuery(allTargetedWindowsQuery);
                    }
                }
                catch (InvalidQueryException) // Do not wrap this type of exception
                {
                    throw;
                }
                catch (Exception e)
                {
                    this.LogWarning("Handle query failed", e);
                }
            }
        }

        /// <summary>
        /// Passes events through unchanged. Only InvalidEventException reaches the caller, and
        /// other failures are logged.
        /// </summary>
        public override void HandleEvent(IInteractionEvent @event)
        {
            try
            {
                NextAgent.HandleEvent(@event);
            }
            catch (InvalidEventException)
            {
                throw;
            }
            catch (Exception e)
            {
                this.LogWarning("Handle event failed", e);
            }
        }

        /// <summary>
        /// If processing or propagation throws, the snapshot is logged and dropped.
        /// </summary>
        protected override void OnInteractorsUpdated(ISnapshot snapshot)
        {
            try
            {
                // handle the snapshot
                var processedSnapshot = _topLevelWindowManager.ProcessSnapshot(snapshot);

                // inform the rest of the pipeline
                base.OnInteractorsUpdated(processedSnapshot);
            }
            catch (Exception exc)
            {
                this.LogWarning("error processing a snapshot", exc);
            }
        }

        protected override void DisposeManagedResources()
        {
            _discardMetroSnapshotsTimer.Stop();
            _discardMetroSnapshotsTimer.Elapsed -= OnMetroDiscardTimerElapsed;
            _discardMetroSnapshotsTimer.Dispose();
        }

        #endregion

        private static bool IsVirtualWindow(ulong hwnd)
        {
            // True when any of the upper 32 bits is set. For example, 0x100000001 is virtual and
            // 0x12345 is not.
            return (hwnd & 0xFFFFFFFF00000000UL) != 0;
        }

        private void OnMetroDiscardTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Ends the discard period and stops the timer so it does not fire again.
            _topLevelWindowManager.DiscardMetroSnapshots = false;
            _discardMetroSnapshotsTimer.Stop();
        }

        /// <summary>
        /// First sends the deleting snapshot, then tells TopLevelWindowManager to discard Metro
        /// snapshots for this window id until the timer elapses.
        /// </summary>
        void OnMetroWindowDisappear(string windowid)
        {
            var snapshot = _topLevelWindowManager.CreateDeletingSnapshot(windowid);
            base.OnInteractorsUpdated(snapshot);

            _topLevelWindowManager.DiscardMetroSnapshots = true;
            _topLevelWindowManager.MetroWinId = windowid;
            _discardMetroSnapshotsTimer.Start();
        }
    }
}
