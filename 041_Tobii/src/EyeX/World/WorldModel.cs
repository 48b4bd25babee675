/*
 * Keeps a per-window model of interactors from incoming snapshots and answers region queries
 * against it. Update sends interactors of bounds-less snapshots, and those tagged with the global
 * window id, to a flat global table keyed by interactor id. It routes all other interactors into
 * one InteractorTree per window id, creating, replacing or dropping trees as the snapshot
 * requires. FindInteractors builds a snapshot of tree nodes inside a rectangle plus every global
 * interactor, and RemoveOldInteractors ages out tree nodes and drops trees that report nothing
 * left to keep. The two dictionaries are the only shared state, and nothing here locks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tobii.EyeX.Common;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.World
{
    public class WorldModel
    {
        /// <summary>
        /// Trees keyed by window id; each tree's WindowId matches its key, which
        /// RemoveOldInteractors relies on when removing a tree.
        /// </summary>
        private readonly Dictionary<string, InteractorTree> _worldTrees;
        /// <summary>
        /// Global interactors keyed by interactor id, each stored with the timestamp of the
        /// snapshot that last delivered it.
        /// </summary>
        private readonly Dictionary<string, GlobalInteractorNode> _globalInteractorNodes;

        /// <summary>
        /// Pairs a global interactor with its arrival time, so FindInteractors can report the
        /// newest time across globals.
        /// </summary>
        private class GlobalInteractorNode
        {
            internal GlobalInteractorNode(IInteractor interactor, double timestamp)
            {
                Interactor = interactor;
                Timestamp = timestamp;
            }

            internal IInteractor Interactor { get; private set; }
            internal double Timestamp { get; private set; }
        }

        public WorldModel()
        {
            _worldTrees = new Dictionary<string, InteractorTree>();
            _globalInteractorNodes = new Dictionary<string, GlobalInteractorNode>();
        }

        /// <summary>
        /// Returns true if any tree, global entry or focus state changed. A snapshot whose bounds
        /// type is None is handled entirely as global interactors and touches no tree.
        /// </summary>
        public bool Update(ISnapshot snapshot)
        {
            IBounds bounds = snapshot.Bounds;

            if (bounds.BoundsType == BoundsType.None)
            {
                return UpdateGlobalInteractors(snapshot.Interactors, snapshot.Timestamp);
            }

            bool hasChanged = false;

            var interactors = snapshot.Interactors.ToList();

            // Checked before partitioning, so a single bad interactor rejects the whole snapshot
            // before any tree is changed.
            if (interactors.Any(interactor => string.IsNullOrEmpty(interactor.WindowId)))
            {
                throw new InvalidNodeDataException("Illegal Id. Window Id must not be null or empty");
            }

            // Partition and update interactors for each window id.
            // (Note that the snapshot can contain interactors for more than one window)
            var windowIdToInteractors = interactors.Partition(interactor => interactor.WindowId);

            List<IInteractor> globalInteractorsInInteractorList;
            // Global interactors are taken out of the partition here, so the window loop below
            // cannot treat them as a normal window.
            if (windowIdToInteractors.TryConsumeValue("GlobalInteractorWindowId", out globalInteractorsInInteractorList))
            {
                if (UpdateGlobalInteractors(globalInteractorsInInteractorList, snapshot.Timestamp))
                {
                    hasChanged = true;
                }
            }

            // Converted once and shared by every window in this snapshot; window ids present in
            // the partition but absent from snapshot.WindowIds are never visited.
            Rectangle boundsRect = bounds.ToRectangleNoTypeCheck();
            double timestamp = snapshot.Timestamp;
            var nonAuthoritativeWindowIds = new HashSet<string>(snapshot.GetValueOrFallback<object[]>("NonAuthoritativeWindowIds", () => new object[0]).Cast<string>());

            foreach (var windowId in snapshot.WindowIds)
            {
                // True for every window not listed under NonAuthoritativeWindowIds; a snapshot
                // without that key gives an empty set, so the flag is true for all windows.
                bool currentWindowIsNonAuthoritative = !nonAuthoritativeWindowIds.Contains(windowId);

                // Get the data for the current window id, or remove the current world tree for windows that were
                //  included in the latest snapshot, but had no interactor in the snapshot.
                List<IInteractor> interactorsList;
                if (!windowIdToInteractors.TryGetValue(windowId, out interactorsList))
                {
                    // When the flag is true, a listed window that sent no interactors loses its
                    // tree; otherwise its tree is left untouched.
                    if (currentWindowIsNonAuthoritative && _worldTrees.Remove(windowId))
                    {
                        hasChanged = true;
                    }
                    continue;
                }

                InteractorTree worldTree;
                // An existing tree whose IsAuthoritative is false is discarded and rebuilt from
                // scratch when the flag is true; with the flag false it is updated in place.
                if (_worldTrees.TryGetValue(windowId, out worldTree) && !worldTree.IsAuthoritative)
                {
                    if (currentWindowIsNonAuthoritative)
                    {
                        if (_worldTrees.Remove(windowId))
                        {
                            hasChanged = true;
                        }
                        worldTree = null;
                    }
                }

                if (worldTree == null)
                {
                    worldTree = new InteractorTree(windowId, currentWindowIsNonAuthoritative);
                    _worldTrees.Add(windowId, worldTree);
                }

                // An id arriving for this window deletes any same-id node held by another tree, so
                // an interactor that moved windows ends up in only one tree.
                if (RemoveInteractorsFromOtherWindows(windowId, interactorsList))
                {
                    hasChanged = true;
                }

                // boundsRect is passed by ref, so anything the tree writes to it carries over to
                // the later windows in this loop.
                if (worldTree.UpdateTreeWithInteractors(interactorsList, ref boundsRect, timestamp, currentWindowIsNonAuthoritative))
                {
                    hasChanged = true;
                }
            }

            string focusedWindow;
            // Focus is applied after all trees are updated, so newly created trees also receive
            // it.
            if (snapshot.TryGetValue("FocusedTopLevelWindow", out focusedWindow))
            {
                if (UpdateFocusedTopLevelInteractor(focusedWindow))
                {
                    hasChanged = true;
                }
            }

            return hasChanged;
        }

        public IEnumerable<IInteractor> GetInteractors()
        {
            // Flattens interactors of all trees; global interactors are not included.
            return _worldTrees.Values.SelectMany(t => t.GetInteractors());
        }

        public ISnapshot FindInteractors(IBounds bounds)
        {
            var windowIds = new List<string>();
            var interactors = new List<IInteractor>();
            // Stays NaN when no tree node and no global interactor is found, and that NaN becomes
            // the snapshot timestamp.
            double maxTimestamp = Double.NaN;

            if (bounds.BoundsType != BoundsType.None)
            {
                var boundsRect = bounds.ToRectangleNoTypeCheck();

                // Trees are visited in ascending Z, so the interactor list and window id list come
                // out in that order.
                foreach (var worldTree in _worldTrees.Values.Where(worldTree => worldTree.BoundsRect.IntersectsWith(boundsRect)).OrderBy(tree => tree.Z))
                {
                    var nodes = worldTree.GetNodesInsideBoundsWithParentsWithOrderedSiblings(boundsRect).ToList();
                    if (nodes.Count > 0)
                    {
                        double treeMaxTimestamp = nodes.Max(node => node.Timestamp);
                        // Merges tree maxima; for example trees with newest nodes at 4.0 and 6.5
                        // give 6.5.
                        maxTimestamp = Double.IsNaN(maxTimestamp) ? treeMaxTimestamp : Math.Max(maxTimestamp, treeMaxTimestamp);

                        var interactorNodes = nodes.Select(node => node.Interactor);
                        interactors.AddRange(interactorNodes);
                        windowIds.Add(worldTree.WindowId);
                    }
                }
            }

            // Global interactors are added whatever the query bounds are, so a None-bounds query
            // returns only them; e.g. a tree maximum 6.5 and global maximum 7.5 give a timestamp
            // of 7.5.
            if (_globalInteractorNodes.Any())
            {
                var globalMaxTimestamp = _globalInteractorNodes.Values.Max(globalInteractorNode => globalInteractorNode.Timestamp);
                maxTimestamp = Double.IsNaN(maxTimestamp) ? globalMaxTimestamp : Math.Max(maxTimestamp, globalMaxTimestamp);

                var globalInteractors = _globalInteractorNodes.Values.Select(globalInteractorNode => globalInteractorNode.Interactor);
                interactors.AddRange(globalInteractors);
                windowIds.Add("GlobalInteractorWindowId");
            }

            return Snapshot.Create(maxTimestamp, bounds, interactors, windowIds);
        }

        
        /// <summary>
        /// Removes interactors with a timestamp older than the supplied kill time.
        /// </summary>
        /// <remarks>
        /// Note that RemoveOldInteractors makes the world-model inconsistent with regard to the client-model:
        /// If a timestamp is evicted from the world-model, but the interactor has not been replaced in the
        /// last kill-interval, then the corresponding interactor will (again) be added to the world-model
        /// when the timestamp is refreshed.
        /// </remarks>
        /// <param name="killTime">The kill-time that determines which interactors are considered old.</param>
        /// <returns>
        /// The earliest time in seconds for which an interactor will expire. The kill-time is returned if there are no
        /// interactors in the world-model.
        /// </returns>
        public double RemoveOldInteractors(double killTime)
        {
            // Any real removal time is below MaxValue, so Math.Min picks the first tree's value;
            // e.g. trees reporting 12 and 9 give 9.
            double earliestRemovalTime = double.MaxValue;

            var worldTreeArray = _worldTrees.Values.ToArray();     // safe iteration, because trees can be removed in the loop
            foreach (InteractorTree worldTree in worldTreeArray)
            {
                double nextRemovalTime;
                if (!worldTree.RemoveOldInteractors(killTime, out nextRemovalTime))
                {
                    // A tree returning false is dropped and its removal time is ignored.
                    _worldTrees.Remove(worldTree.WindowId);
                    continue;
                }

                earliestRemovalTime = Math.Min(nextRemovalTime, earliestRemovalTime);
            }

            // Only trees are counted: with global interactors present but no trees left, killTime
            // is still returned.
            if (!_worldTrees.Any())
            {
                // The kill-time will work as an "invalid" value: or at least a very old time. A sort of "now".
                return killTime;
            }

            return earliestRemovalTime;
        }

        /// <summary>
        /// Returns true if any global interactor was added, removed or replaced by one that
        /// compares unequal. All validation runs before any entry changes, so a bad item leaves the
        /// table as it was.
        /// </summary>
        private bool UpdateGlobalInteractors(IEnumerable<IInteractor> globalInteractors, double timestamp)
        {
            var globalInteractorsList = globalInteractors.ToList();

            if (globalInteractorsList.Any(interactor => interactor.WindowId != "GlobalInteractorWindowId"))
            {
                throw new InvalidNodeDataException("global interactor with illegal window id, expected: Literals.GlobalInteractorWindowId");
            }

            if (globalInteractorsList.Any(interactor => interactor.Bounds.BoundsType != BoundsType.None))
            {
                throw new InvalidNodeDataException("global interactor with illegal bounds type, expected: BoundsType.None");
            }

            bool hasChanged = false;

            foreach (var globalInteractor in globalInteractorsList)
            {
                var id = globalInteractor.Id;

                GlobalInteractorNode previousInteractorNode;
                // The previous node is consumed here; only an interactor not marked deleted is
                // added back, stamped with the new timestamp.
                bool hasPreviousInteractorNode = _globalInteractorNodes.TryConsumeValue(id, out previousInteractorNode);

                bool interactorExistsAfterUpdate = false;
                if (!globalInteractor.IsDeleted)
                {
                    _globalInteractorNodes.Add(id, new GlobalInteractorNode(globalInteractor, timestamp));
                    interactorExistsAfterUpdate = true;
                }

                // Presence differs before and after (added, or deleted) so this counts as a
                // change; deleting an unknown id sets neither flag and reports no change.
                if (interactorExistsAfterUpdate ^ hasPreviousInteractorNode)
                {
                    hasChanged = true;
                }
                else if (interactorExistsAfterUpdate && !InteractorUtils.CompareInteractors(previousInteractorNode.Interactor, globalInteractor, false, false))
                {
                    hasChanged = true;
                }
            }

            return hasChanged;
        }

        private bool UpdateFocusedTopLevelInteractor(string focusedWindowId)
        {
            bool hasChanged = false;
            // Every tree is asked even after one reports a change, so all trees receive the new
            // focused window.
            foreach (var interactorTree in _worldTrees.Values)
            {
                if (interactorTree.UpdateFocusedTopLevelInteractor(focusedWindowId))
                {
                    hasChanged = true;
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Returns true if at least one node in another tree was deleted; the tree for windowId
        /// itself is skipped.
        /// </summary>
        private bool RemoveInteractorsFromOtherWindows(string windowId, List<IInteractor> interactors)
        {
            bool hasChanged = false;
            foreach (var entry in _worldTrees)
            {
                if (entry.Key == windowId)
                {
                    continue;
                }
                foreach (var interactor in interactors)
                {
                    var id = interactor.Id;
                    InteractorNode node;
                    if (entry.Value.Nodes.ContainsKey(id) && entry.Value.Nodes.TryGetValue(id, out node))
                    {
                        node.Delete();
                        hasChanged = true;
                    }
                }
            }
            return hasChanged;
        }
    }
}
