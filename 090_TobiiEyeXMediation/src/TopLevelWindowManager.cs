/*
 * Rewrites client snapshots so that each window's root-level interactors hang under a top-level
 * interactor for that window. ProcessSnapshot first registers or removes virtual windows described
 * by the snapshot's interactors through HandleVirtualWindows, then InsertTopLevelWindows uses a
 * new TopLevelInteractorsHelper to build the window interactors, reparent root-level interactors
 * and rewrite the window id list and properties. DiscardMetroSnapshots is volatile so a write from
 * another thread is seen here; when set, the processed snapshot is replaced by a deleting snapshot
 * for MetroWinId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Common.Windows;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Diagnostics.Framework;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Mediation
{
    public class TopLevelWindowManager : IShotgunInfoProvider
    {
        private readonly IWindowManager _windowManager;
        private readonly ISpaceChanger _spaceChanger;
        public volatile bool DiscardMetroSnapshots;
        internal string MetroWinId { get; set; }

        public TopLevelWindowManager(IWindowManager windowManager, ISpaceChanger spaceChanger)
        {
            _windowManager = windowManager;
            _spaceChanger = spaceChanger;
            DiscardMetroSnapshots = false;
            MetroWinId = string.Empty;
        }

        public ISnapshot InsertTopLevelWindows(ISnapshot clientSnapshot, out bool error)
        {
            error = false;
            // Only a concrete Snapshot can be edited; other snapshots, and those with no bounds or
            // BoundsType.None, are returned unchanged with error left false.
            if (!(clientSnapshot is Snapshot snapshot)) { return clientSnapshot; }

            var snapshotBounds = snapshot.Bounds;
            if (snapshotBounds == null) { return clientSnapshot; }

            if (snapshotBounds.BoundsType == BoundsType.None) { return clientSnapshot; }

            var topLevelInteractorsHelper = new TopLevelInteractorsHelper(_windowManager, _spaceChanger);
            // Copied before SetWindowIds replaces the list, because the original ids are needed
            // below to find which windows were added.
            var snapshotWindowIds = snapshot.WindowIds.ToList();
            // A failed lookup only sets the error flag; the snapshot is still rewritten with what
            // was resolved.
            if (!topLevelInteractorsHelper.CreateTopLevelInteractors(snapshotBounds, snapshotWindowIds)) { error = true; }

            var foundInteractors = ProcessInteractorsFromSnapshot(snapshot.Interactors.Cast<Interactor>(), topLevelInteractorsHelper.DeletingWindowsIds, topLevelInteractorsHelper.TopLevelInteractors);

            // The new window id list holds both the windows found in the bounds and the original
            // ids, including ids marked for deletion.
            snapshot.SetWindowIds(topLevelInteractorsHelper.AllWindowInfos.Keys);
            snapshot.ClearInteractors();
            snapshot.AddInteractors(foundInteractors);
            snapshot.SetValue("FocusedTopLevelWindow", topLevelInteractorsHelper.FocusedWindow.ToString());
            // An absent property falls back to an empty array, so the union below starts from the
            // new ids only.
            var oldNonAuthoritativeWindows = snapshot.GetValueOrFallback("NonAuthoritativeWindowIds", () => new object[0]).Cast<string>();
            // Windows added here rather than declared by the client are non-authoritative; for
            // example window ids {A, B, C}, snapshot ids {A} and old list {D} give {B, C, D}.
            var nonAuthoritativeWindows = CollectNonAuthoritativeWindowIdsForUpdatedSnapshot(oldNonAuthoritativeWindows, topLevelInteractorsHelper.AllWindowInfos.Keys, snapshotWindowIds);
            snapshot.SetValue("NonAuthoritativeWindowIds", nonAuthoritativeWindows);

            // The check comes after the snapshot has been rewritten, so the rewrite still happens
            // when the result is discarded.
            if (DiscardMetroSnapshots)
            {
                return CreateDeletingSnapshot(MetroWinId);
            }

            return snapshot;
        }

        public void HandleVirtualWindows(ISnapshot snapshot)
        {
            // Returns early when no window id has virtual-window length, leaving interactors
            // untouched.
            if (snapshot.WindowIds.All(wid => !VirtualWindowHelper.IdHasVirtualWindowLength(wid))) { return; }

            foreach (var interactor in snapshot.Interactors)
            {
                if (VirtualWindowHelper.IsVwParentId(interactor.ParentId))
                {
                    // Virtual window interactors are moved to the root; interactors that aren't
                    // the concrete type are changed through their property bag instead.
                    if (interactor is Interactor writableInteractor) { writableInteractor.ParentId = "_RootId"; }
                    else { interactor.SetValue("ParentId", "_RootId"); }

                    var virtualWindowId = _windowManager.VirtualWindowIdToShotgunId(interactor.Id);
                    // A deleted virtual window interactor removes the virtual window and is not
                    // registered again.
                    if (interactor.IsDeleted) { _windowManager.RemoveVirtualWindow(virtualWindowId); continue; }

                    var zLinkBehavior = interactor.Behaviors.FirstOrDefault(behavior => behavior.BehaviorType == BehaviorType.VirtualWindow);
                    if (interactor.Bounds.BoundsType == BoundsType.Rectangular && zLinkBehavior != null)
                    {
                        var vwBounds = interactor.Bounds.ToRectangleNoTypeCheck();
                        var vwLinkedToWindow = zLinkBehavior.Data.GetValue<bool>("ZLinkedToWindow");
                        uint linkedHwndUint = 0;
                        // A window linked in z order needs a WindowId that parses as an unsigned
                        // handle, otherwise it isn't registered; an unlinked one is registered
                        // with a zero handle.
                        if (!vwLinkedToWindow || uint.TryParse(interactor.WindowId, out linkedHwndUint))
                        {
                            _windowManager.AddOrUpdateVirtualWindow(vwBounds, (int)interactor.Z, virtualWindowId, new IntPtr(linkedHwndUint));
                        }
                    }
                }
            }
        }

        public Task<PointCacheImageData> GetPointCacheImage()
        {
            var image = _windowManager.GetPointCacheImage(out var width, out var height);
            return Task.FromResult(new PointCacheImageData { Data = image, Width = width, Height = height });
        }

        /// <summary>
        /// Builds a snapshot with NegativeInfinity as its first argument, empty rectangular bounds
        /// at the origin and the single given window id.
        /// </summary>
        public ISnapshot CreateDeletingSnapshot(string windowId)
        {
            return Snapshot.Create(double.NegativeInfinity, Bounds.CreateRectangular(0, 0, 0, 0), new[] { windowId });
        }

        private static string[] CollectNonAuthoritativeWindowIdsForUpdatedSnapshot(IEnumerable<string> exisitingNonAuthoritativeWindowIds, IEnumerable<string> windowIds, IEnumerable<string> snapshotWindowIds)
        {
            return windowIds.Except(snapshotWindowIds).Union(exisitingNonAuthoritativeWindowIds).ToArray();
        }

        /// <summary>
        /// The result starts with all top-level window interactors, then adds the snapshot's
        /// interactors that survive the filter.
        /// </summary>
        private static IEnumerable<IInteractor> ProcessInteractorsFromSnapshot(IEnumerable<Interactor> snapshotInteractors, HashSet<string> deletingWindowIds, Dictionary<string, IInteractor> topLevelWindowInteractors)
        {
            var allInteractors = topLevelWindowInteractors.Values.ToList();

            // Virtual window interactors are dropped, having been handled by HandleVirtualWindows,
            // and so are interactors of windows marked for deletion.
            var snapshotInteractorsByWindowId = snapshotInteractors
                .Where(i => !VirtualWindowHelper.HasVwPrefix(i.Id) && !deletingWindowIds.Contains(i.WindowId))
                .GroupBy(interactor => interactor.WindowId);
            foreach (var windowedInteractors in snapshotInteractorsByWindowId)
            {
                if (windowedInteractors.Key.Equals("GlobalInteractorWindowId"))
                {
                    // global interactor
                    allInteractors.AddRange(windowedInteractors);
                    continue;
                }

                string parentId = null;
                foreach (var interactor in windowedInteractors)
                {
                    // Only root-level interactors are reparented; nested ones keep their parent
                    // inside the window.
                    if (interactor.ParentId.Equals("_RootId"))
                    {
                        // The parent id is looked up once per window group and reused for the
                        // group's later root-level interactors.
                        if (parentId == null)
                        {
                            if (!topLevelWindowInteractors.TryGetValue(interactor.WindowId, out var parentForWindow))
                            {
                                interactor.LogInfo("Found a root-level interactor " + interactor.Id + " with an undeclared window id " + interactor.WindowId);
                                // An interactor whose window has no top-level interactor is left
                                // out of the result; parentId stays null, so the next root-level
                                // interactor in the group repeats the lookup.
                                continue;
                            }
                            parentId = parentForWindow.Id;
                        }
                        interactor.ParentId = parentId;
                    }

                    allInteractors.Add(interactor);
                }
            }

            return allInteractors;
        }

        public ISnapshot ProcessSnapshot(ISnapshot snapshot)
        {
            // Virtual windows are registered or removed first, so the window manager holds this
            // snapshot's virtual windows when the helper queries windows within the bounds.
            HandleVirtualWindows(snapshot);

            // The error flag is discarded here; the rewritten snapshot is returned either way.
            return InsertTopLevelWindows(snapshot, out _);
        }
    }
}
