/*
 * Keeps a tree of interactor nodes for one window and merges batches of interactors into it. Each
 * batch is indexed by an update context, which walks down from every known top-level interactor
 * and every orphan. That walk spares nodes seen in the batch from deletion and queues new or
 * misplaced ones for relinking. UpdateTreeWithContext then relinks, deletes and updates node
 * content, and reports whether anything changed. Queries return the nodes that intersect a
 * rectangle, and can order them as a Z-sorted hierarchy. The file also defines a pannable event
 * behavior whose abstract payload is either a pan velocity or a timed step.
 */
namespace Tobii.EyeX.Foundation {
    using Common;
    using Common.Extensions;
    using Tobii.Tech.NETCommon.Mathematics;
    using Common.PropertyBag;
    using Framework;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Tobii.Tech.NETCommon.ClrExtensions;
    using BehaviorType = Tobii.Interaction.Framework.BehaviorType;

    /// <summary>
    /// Holds three maps: every node by id, the top-level interactors (ParentId "_RootId") by id,
    /// and orphans whose parent was not yet known. BoundsRect and Z are derived only from the
    /// top-level interactors.
    /// </summary>
    public class InteractorTree {
        /// <summary>
        /// No line in this class adds to this map; it is only read here, through lookups and
        /// enumeration.
        /// </summary>
        public readonly ConcurrentDictionary<string, InteractorNode> Nodes = new ConcurrentDictionary<string, InteractorNode>();
        /// <summary>
        /// Filled by UpdateTreeWithContext and emptied only by TryRemoveNode, so top-level
        /// interactors from earlier batches are walked again on every update.
        /// </summary>
        private readonly ConcurrentDictionary<string, IInteractor> _topLevelInteractors = new ConcurrentDictionary<string, IInteractor>();
        /// <summary>
        /// Interactors whose ParentId was neither in their own batch nor "_RootId". They are kept
        /// across updates so that a later batch creating the parent can link them. TreeIsComplete
        /// is true only while this is empty.
        /// </summary>
        private readonly ConcurrentDictionary<string, IInteractor> _orphans = new ConcurrentDictionary<string, IInteractor>();

        public String WindowId { get; private set; }
        public bool IsAuthoritative { get; private set; }

        public Rectangle BoundsRect { get; private set; }
        public double Z { get; private set; }

        /// <summary>
        /// Shared empty result, so a query on a tree with no top-level interactors allocates
        /// nothing.
        /// </summary>
        private static readonly InteractorNode[] EmptyInteractorList = new InteractorNode[0];

        /// <summary>
        /// Throwaway wrapper used by GetNodesInsideBoundsWithParentsWithOrderedSiblings to rebuild
        /// parent-child links among the selected nodes, so siblings can be sorted by Z.
        /// </summary>
        private class HierarchicalNodeContainer {
            internal readonly InteractorNode Node;
            internal readonly List<HierarchicalNodeContainer> Children = new List<HierarchicalNodeContainer>();

            internal HierarchicalNodeContainer(InteractorNode node) {
                Node = node;
            }
        }

        public InteractorTree(string windowId, bool isAuthoritative) {
            WindowId = windowId;
            IsAuthoritative = isAuthoritative;
        }

        /// <summary>
        /// Throws on the first bad interactor. Only the id "_RootId" may lack a ParentId. The
        /// duplicate check runs after the loop, and the sequence is enumerated several times. For
        /// example, ids a, b, a give 2 distinct ids against 3 items, so it throws.
        /// </summary>
        public static void ValidateInteractors(IEnumerable<IInteractor> interactors) {

            foreach (IInteractor interactor in interactors) {
                if (interactor == null) {
                    throw new NotSupportedException("null Interactors are not supported");
                }
                if (String.IsNullOrEmpty(interactor.Id)) {
                    throw new InvalidNodeDataException("Illegal Id. Interactor Id must not be null or empty");
                }
                if (!interactor.Id.Equals("_RootId") && String.IsNullOrEmpty(interactor.ParentId)) {
                    throw new InvalidNodeDataException("Illegal Id. Parent Id must not be null or empty");
                }
                if (String.IsNullOrEmpty(interactor.WindowId)) {
                    throw new InvalidNodeDataException("Illegal Id. Window Id must not be null or empty");
                }
                foreach (var behavior in interactor.Behaviors) {
                    behavior.Validate();
                }
                interactor.Bounds.As<IValidatable>(v => v.Validate());
            }
            if (interactors.Select(i => i.Id).Distinct().Count() != interactors.Count()) {
                throw new InvalidNodeDataException("Duplicate interactor ids");
            }
        }

        /// <summary>
        /// Walks up the ParentId chain from each interactor and throws if the chain comes back to
        /// that interactor. Example: a has parent b and b has parent a. Checking a moves to b,
        /// whose parent equals a, so it throws.
        /// </summary>
        public static void FindCircularParentIdReferences(IEnumerable<IInteractor> interactors) {
            foreach (IInteractor interactor in interactors) {
                CheckParents(interactor, interactors, interactor.Id);
            }
        }

        public IEnumerable<IInteractor> GetInteractors() {
            return Nodes.Values.Select(node => node.Interactor);
        }

        /// <summary>
        /// The walk ends quietly when a parent id is absent from the set (FirstOrDefault gives
        /// null), when the root is reached, or when an id repeats. Each step searches the whole
        /// sequence linearly.
        /// </summary>
        private static void CheckParents(IInteractor interactor, IEnumerable<IInteractor> interactors, String unAllowedInteractorId) {
            var visited = new HashSet<string>();
            while (true) {
                if (interactor == null) {
                    return;
                }
                // A loop that does not pass the starting interactor is reported when its own members are checked.
                if (!visited.Add(interactor.Id)) {
                    return;
                }
                if (interactor.Id.Equals("_RootId")) {
                    return;
                }
                if (interactor.ParentId.Equals("_RootId")) {
                    return;
                }
                if (interactor.ParentId.Equals(unAllowedInteractorId)) {
                    throw new InvalidNodeDataException("Cyclic reference to interactor with id: " + unAllowedInteractorId);
                }
                interactor = interactors.FirstOrDefault(i => i.Id.Equals(interactor.ParentId));
            }
        }

        /// <summary>
        /// Descends through the incoming batch via updateContext.GetChildren, not through the
        /// node's current children. A deleted interactor stops the descent, so its id stays a
        /// deletion candidate and its batch children are never visited.
        /// </summary>
        private void UpdateTreeRecursively(IInteractor interactor, InteractorTreeUpdateContext updateContext) {
            if (interactor.IsDeleted) {
                return;
            }
            var interactorId = interactor.Id;
            // Appearing in the batch saves this id from deletion, even if its node intersects the
            // update bounds.
            updateContext.RemoveDeleteCandidate(interactorId);
            var childrenOfInteractor = updateContext.GetChildren(interactorId);
            InteractorNode node;
            // An id with no node yet is queued for moving, so the move pass links it under its
            // ParentId.
            if (!Nodes.TryGetValue(interactorId, out node)) {
                node = new InteractorNode(interactorId, this);
                updateContext.AddNodeToMove(interactorId);
            } else {
                // Existing children that also appear in the batch under this parent stay put; the
                // ones left in this map afterwards are not in the batch.
                var nodeChildrenInMap = node.GetChildren().ToDictionary(n => n.Id);
                foreach (var childInteractor in childrenOfInteractor) {
                    var childId = childInteractor.Id;
                    if (nodeChildrenInMap.TryGetValue(childId, out _)) {
                        //node is fine and shall not be moved
                        nodeChildrenInMap.Remove(childId);
                    } else {
                        //node is not in the right place, add it for moving
                        updateContext.AddNodeToMove(childInteractor.Id);
                    }
                }
                foreach (var node1 in nodeChildrenInMap.Values) {
                    // A missing child outside the update rectangle is kept, since the batch does
                    // not cover its area; one inside stays a deletion candidate.
                    if (!node1.BoundsRect.IntersectsWith(updateContext.BoundsRect)) {
                        updateContext.RemoveDeleteCandidate(node1.Id);
                    }
                }
            }
            //reevaluate orphans, link if fits
            foreach (var orphan in _orphans.ToArray()) {
                if (orphan.Value.ParentId == node.Id) {
                    updateContext.AddNodeToMove(orphan.Value.Id);
                    _orphans.Remove(orphan.Key);
                }
            }
            //handle children
            foreach (var childInteractor in childrenOfInteractor) {
                UpdateTreeRecursively(childInteractor, updateContext);
            }
        }

        /// <summary>
        /// Non blocking
        /// </summary>
        /// <returns>true if tree had some significant change</returns>
        public bool UpdateTreeWithInteractors(List<IInteractor> interactors, ref Rectangle boundsRect, double timestamp, bool isAuthoritative = true) {
            if (isAuthoritative && !interactors.Any()) {
                return false;
            }
            var updateContext = new InteractorTreeUpdateContext(interactors, this, ref boundsRect, isAuthoritative);
            return UpdateTreeWithContext(updateContext, timestamp);
        }

        /// <summary>
        /// Same merge, but through InteractorTreeAdderContext with authoritative set to true. An
        /// empty batch is ignored and the change flag is discarded.
        /// </summary>
        public void AddInteractorsToTree(List<IInteractor> interactors, ref Rectangle boundsRect, double timestamp) {
            if (!interactors.Any()) {
                return;
            }
            var updateContext = new InteractorTreeAdderContext(interactors, this, ref boundsRect, true);
            UpdateTreeWithContext(updateContext, timestamp);
        }

        /// <summary>
        /// Union of all top-level bounds. Example: (0,0,10,10) and (5,5,10,10) give min 0,0 and max
        /// 15,15, so (0,0,15,15). With no top-level interactors, BoundsRect keeps its previous
        /// value.
        /// </summary>
        private void CalcBoundsRect() {
            double minX = double.MaxValue;
            double minY = double.MaxValue;
            double maxX = double.MinValue;
            double maxY = double.MinValue;

            foreach (var rect in _topLevelInteractors.Values.Select(topLevelInteractor => topLevelInteractor.Bounds.ToRectangleNoTypeCheck())) {
                minX = Math.Min(minX, rect.X);
                minY = Math.Min(minY, rect.Y);
                maxX = Math.Max(maxX, rect.X + rect.Width);
                maxY = Math.Max(maxY, rect.Y + rect.Height);
            }
            if (_topLevelInteractors.Any()) {
                BoundsRect = new Rectangle(minX, minY, maxX - minX, maxY - minY);
            }
        }

        /// <summary>
        /// Takes the smallest top-level Z; with none, Z is left unchanged.
        /// </summary>
        private void CalcZ() {
            var allZ = _topLevelInteractors.Values.Select(toplevelInteractor => toplevelInteractor.Z).ToList();
            if (allZ.Any()) {
                Z = allZ.Min();
            }
        }

        /// <summary>
        /// Order matters. Top-levels are registered first, so the walk includes them and
        /// CalcBoundsRect sees them. Both walks must finish before moves and deletes read the
        /// context. Relinking happens before deletion, and content updates come last.
        /// </summary>
        private bool UpdateTreeWithContext(InteractorTreeUpdateContext updateContext, double timestamp) {
            foreach(var tlInteractor in updateContext.GetTopLevelInteractors()) {
                _topLevelInteractors.AddOrUpdate(tlInteractor.Id, tlInteractor, (k, v) => tlInteractor);
            }
            // Orphans are computed from this batch only; older orphans are reached through the
            // orphan scan inside UpdateTreeRecursively.
            var orphans = updateContext.GetTopLevelOrphans();
            CalcBoundsRect();
            CalcZ();
            foreach (var interactor in _topLevelInteractors.Values) {
                UpdateTreeRecursively(interactor, updateContext);
            }
            
            // Walking orphans spares their subtrees from deletion and queues their new nodes, even
            // though they have no parent yet.
            foreach (var interactor in orphans) {
                UpdateTreeRecursively(interactor, updateContext);
            }

            foreach (var orphan in orphans) {
                var orph = orphan;
                _orphans.AddOrUpdate(orphan.Id, orph, (k, v) => orph);
            }

            // Read before the move pass, which can only set the flag to true.
            var hasNodesToDelete = updateContext.GetNodesToDelete().Any();

            foreach (var movingNodeId in updateContext.GetIdsOfNodesToMove()) {
                InteractorNode node;
                if (Nodes.TryGetValue(movingNodeId, out node)) {
                    String newParentId;
                    IInteractor interactor;
                    // The new parent comes from the batch when the id is in it, otherwise from the
                    // node's current interactor (a relinked older orphan).
                    if (updateContext.TryGetInteractor(movingNodeId, out interactor)) {
                        newParentId = interactor.ParentId;
                    }
                    else {
                        newParentId = node.Interactor.ParentId;
                    }
                    // A successful Relink means the node now has a parent, so it is no longer an
                    // orphan.
                    if (node.Relink(newParentId)) {
                        _orphans.TryRemove(movingNodeId, out _);
                    }
                    // Any move of an existing node counts as a significant change, whether or not
                    // Relink succeeded.
                    hasNodesToDelete = true;
                }
            }
            foreach (var node in updateContext.GetNodesToDelete()) {
                node.Delete();
            }
            //Update all existing nodes never structural update is needed
            foreach (var interactor in updateContext.GetInteractors()) {
                if (Nodes.TryGetValue(interactor.Id, out var foundNode)){
                    if (!hasNodesToDelete && !InteractorUtils.CompareInteractors(foundNode.Interactor, interactor, true, true)) {
                        hasNodesToDelete = true;
                    }
                    foundNode.Update(interactor, timestamp);
                }
            }
            // True when anything was deleted, any existing node was queued to move, or any content
            // differed.
            return hasNodesToDelete;
        }
        
        /// <summary>
        /// Partial overlap counts; a node only needs to intersect the rectangle.
        /// </summary>
        public IEnumerable<InteractorNode> GetNodesInsideBounds(Rectangle boundsRect) {
            return Nodes.Values.Where(node => boundsRect.IntersectsWith(node.BoundsRect));
        }

        /// <summary>
        /// Returns the nodes intersecting the rectangle plus all their ancestors, in depth-first
        /// pre-order. Subtrees whose topmost node is not a registered top-level interactor (orphan
        /// chains) get containers but are never emitted.
        /// </summary>
        public IEnumerable<InteractorNode> GetNodesInsideBoundsWithParentsWithOrderedSiblings(Rectangle boundsRect) {

            if (!_topLevelInteractors.Any()) {
                return EmptyInteractorList;
            }
            var interactorNodes = GetNodesInsideBounds(boundsRect).ToArray();
            var containers = new Dictionary<string, HierarchicalNodeContainer>();

            Func<InteractorNode, HierarchicalNodeContainer> createContainer = (node) => {
                var container = new HierarchicalNodeContainer(node);
                containers.Add(node.Id, container);
                return container;
            };

            // Memoised through containers, so each node gets one container. Ancestors outside the
            // rectangle are pulled in to keep the hierarchy connected.
            Func<InteractorNode, HierarchicalNodeContainer> recurse = null;
            recurse = (node) => {
                if (containers.TryGetValue(node.Id, out var resolved)) {
                    return resolved;
                }
                var parent = node.Parent;
                //its a top level or orphan interactor
                if (parent == null) {
                    return createContainer(node);
                }
                var parentContainer = recurse(parent);
                var container = createContainer(node);
                parentContainer.Children.Add(container);
                return container;
            };

            for (int i = 0, length = interactorNodes.Length; i < length; i++) {
                recurse(interactorNodes[i]);
            }

            //Order regarding Z within structure
            var resolvingStack = new Stack<HierarchicalNodeContainer>();
            if (!_topLevelInteractors.Any()) {
                return new List<InteractorNode>();
            }
            // Top-level containers are pushed in the map's key order, so they come out in reverse
            // of that order.
            foreach (var key in _topLevelInteractors.Keys) {
                if (containers.TryGetValue(key, out var topLevelContainer)) {
                    resolvingStack.Push(topLevelContainer);
                }
            }

            var result = new List<InteractorNode>();
            while (resolvingStack.Any()) {
                var container = resolvingStack.Pop();
                result.Add(container.Node);
                // Children are pushed highest Z first, so the lowest Z pops first. Example: Z 3,
                // 1, 2 are pushed 3, 2, 1 and emitted 1 (with its subtree), then 2, then 3.
                foreach (var childContainer in container.Children.OrderByDescending(child => child.Node.Z)) {
                    resolvingStack.Push(childContainer);
                }
            }
            return result;
        }

        /// <summary>
        /// Deletes the node and also drops the id from the top-level map, in case it was one.
        /// </summary>
        public bool TryRemoveNode(string id) {
            if (TryGetNode(id, out InteractorNode node)) {
                node.Delete();
                _topLevelInteractors.TryRemove(id, out _);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Non blocking
        /// </summary>
        public bool RemoveOldInteractors(double killTime, out double oldestInteractorAliveInTreeTimestamp) {
            oldestInteractorAliveInTreeTimestamp = 0;
            if (!_topLevelInteractors.Any()) {
                return false;
            }
            if (!Nodes.TryGetValue(_topLevelInteractors.Keys.First(), out var toplevelInteractorNode)) {
                return false;
            }
            return toplevelInteractorNode.RemoveOldInteractors(killTime, out oldestInteractorAliveInTreeTimestamp);
        }

        public bool TryGetNode(string id, out InteractorNode interactorNode) {
            return Nodes.TryGetValue(id, out interactorNode);
        }

        public bool TreeIsComplete() {
            return !_orphans.Any();
        }

        /// <summary>
        /// Sets "IsFocusedTopLevelWindow" on each top-level interactor to whether its WindowId
        /// matches. Returns true if any UpdateValue call reported a change.
        /// </summary>
        public bool UpdateFocusedTopLevelInteractor(string focusedWindowId) {
            var changed = false;
            foreach (var topLevelInteractor in _topLevelInteractors.Values) {
                var isFocused = topLevelInteractor.WindowId == focusedWindowId;
                if (topLevelInteractor.UpdateValue("IsFocusedTopLevelWindow", isFocused)) {
                    changed = true;
                }
            }
            return changed;
        }
    }

    /// <summary>
    /// Working state for one merge. It indexes the batch by ParentId and by Id, and tracks deletion
    /// candidates and ids to move. AddNodeToMove removes an id from the candidates, so a moved node
    /// is never deleted.
    /// </summary>
    public class InteractorTreeUpdateContext {
        public readonly Rectangle BoundsRect;
        public bool IsAuthoritative { get; private set; }

        private readonly Dictionary<string, InteractorNode> _nodeDeletionCandidates;
        private readonly Dictionary<string, List<IInteractor>> _interactorsByParentId;
        private readonly Dictionary<string, IInteractor> _interactorsById;
        private readonly HashSet<string> _idsOfNodesToMove = new HashSet<string>();

        public InteractorTreeUpdateContext(List<IInteractor> interactors, InteractorTree interactorTree, ref Rectangle boundsRect, bool isAuthoritative) {
            // Keyed by ParentId, so GetChildren, GetTopLevelInteractors and GetTopLevelOrphans all
            // read from this one index.
            _interactorsByParentId = interactors.Partition(interactor => interactor.ParentId);
            // ToDictionary throws on duplicate ids, so a batch with duplicates fails here.
            _interactorsById = interactors.ToDictionary(interactor => interactor.Id);

            // When authoritative, every existing node intersecting the bounds starts as a
            // candidate, and the walk keeps only the ones it confirms. Otherwise nothing is
            // deleted unless marked IsDeleted.
            _nodeDeletionCandidates = isAuthoritative ? interactorTree.GetNodesInsideBounds(boundsRect).ToDictionary(node => node.Id) : new Dictionary<string, InteractorNode>();

            // Existing nodes whose batch interactor is marked IsDeleted become candidates even
            // outside the bounds or in a non-authoritative update.
            foreach (var interactor in interactors.Where(interactor => interactor.IsDeleted)) {
                if (!_nodeDeletionCandidates.ContainsKey(interactor.Id) && interactorTree.TryGetNode(interactor.Id, out var foundNode)) {
                    _nodeDeletionCandidates.Add(foundNode.Id, foundNode);
                }
            }
            IsAuthoritative = isAuthoritative;
            BoundsRect = boundsRect;
        }

        /// <summary>
        /// Returns a fresh empty list for ids with no children in the batch; it is not stored in
        /// the index.
        /// </summary>
        public List<IInteractor> GetChildren(string interactorId) {
            if (!_interactorsByParentId.TryGetValue(interactorId, out var children)) {
                children = new List<IInteractor>();
            }
            return children;
        }

        public void AddNodeToMove(string interactorId) {
            _nodeDeletionCandidates.Remove(interactorId);
            _idsOfNodesToMove.Add(interactorId);
        }

        public void RemoveDeleteCandidate(string interactorId) {
            _nodeDeletionCandidates.Remove(interactorId);
        }

        public List<IInteractor> GetTopLevelInteractors () {
            if (_interactorsByParentId.TryGetValue("_RootId", out var topLevel)) {
                return topLevel;
            }
            return new List<IInteractor>();
        }

        /// <summary>
        /// Collects interactors whose ParentId is neither "_RootId" nor any id in the batch.
        /// Example: a under "_RootId", b under a and c under x yields only c. An interactor with id
        /// "_RootId" is never included.
        /// </summary>
        public List<IInteractor> GetTopLevelOrphans() {
            var orphans = new List<IInteractor>();
            foreach (var parentIdToInteractors in _interactorsByParentId) {
                if (!_interactorsById.ContainsKey(parentIdToInteractors.Key) && parentIdToInteractors.Key != "_RootId") {
                    var activeInteractors = parentIdToInteractors.Value.Where((interactor) => !interactor.Id.Equals("_RootId"));
                    orphans.AddRange(activeInteractors);
                }
            }
            return orphans;
        }

        public bool TryGetInteractor(string id, out IInteractor interactor) {
            return _interactorsById.TryGetValue(id, out interactor);
        }

        public IEnumerable<IInteractor> GetInteractors() {
            return _interactorsById.Values;
        }

        public IEnumerable<string> GetIdsOfNodesToMove() {
            return _idsOfNodesToMove;
        }
        
        /// <summary>
        /// Virtual; InteractorTreeAdderContext is passed where this type is expected, so it may
        /// override which nodes are deleted.
        /// </summary>
        public virtual IEnumerable<InteractorNode> GetNodesToDelete() {
            return _nodeDeletionCandidates.Values;
        }

    }
    /// <summary>
    /// Pannable behavior with a timestamp and a payload that is either a pan velocity or a step
    /// with a duration, as chosen by the two factories. Its properties are also reachable by name
    /// through the collection built in EnsureFuncProperties.
    /// </summary>
    public class PannableEventBehavior : InteractionObjectBase, IBehavior, IClientSpaceConvertable, ICopyable<PannableEventBehavior> {
        private PanEventPayload _payload;
        private double _timestamp;

        public BehaviorType BehaviorType => BehaviorType.Pannable;
        public double Timestamp => _timestamp;

        /// <summary>
        /// Exposes the payload as the IBehavior property bag, so generic code reads the same object
        /// returned by Data.
        /// </summary>
        IPropertyBag IBehavior.Data => _payload;
        
        public void ConvertToClientCoordinates(ISpaceChanger spaceChanger) {
            _payload.ConvertToClientCoordinates(spaceChanger);
        }
        
        public PanEventPayload Data => _payload;

        public static PannableEventBehavior CreatePanEvent(double timestamp, Vector2 panVelocity) {
            return new PannableEventBehavior {
                _timestamp = timestamp,
                _payload = new PannablePanEventPayload {
                    PanVelocity = panVelocity
                }
            };
        }
        
        public static PannableEventBehavior CreateStepEvent(double timestamp, Vector2 step, double duration) {
            return new PannableEventBehavior {
                _timestamp = timestamp,
                _payload = new PannableStepEventPayload {
                    Step = step,
                    Duration = duration
                }
            };
        }

        /// <summary>
        /// Deep-copies the payload through its derived class. Extra properties are copied only when
        /// present, with the new copy passed by ref as the target.
        /// </summary>
        public PannableEventBehavior CreateDeepCopy() {
            var copy = new PannableEventBehavior {
                _timestamp = _timestamp,
                _payload = _payload.CreateDeepCopy()
            };
            if (ExtraProperties != null) {
                InteractionObjectBase baseOfBehavior = copy;
                CopyExtraProperties(ref baseOfBehavior);
            }
            return copy;
        }

        /// <summary>
        /// new hides the base member so callers on this type get the deep copy.
        /// </summary>
        public new object CreateDeepObjectCopy() {
            return CreateDeepCopy();
        }
        
        protected override Dictionary<string, IProperty> EnsureTypeProperties() {
            return EnsureFuncProperties().Properties;
        }
        
        /// <summary>
        /// Builds name-to-accessor entries over this instance. BehaviorType is a constant whose
        /// setter does nothing, while Timestamp and Data read and write the private fields.
        /// </summary>
        private PropertyCollection<PannableEventBehavior> EnsureFuncProperties() {
            var propertyCollection = new PropertyCollection<PannableEventBehavior> {
                InteractionObject = this
            };
            propertyCollection.Properties = new Dictionary<string, IProperty> {
                { "BehaviorType", new FuncProperty<PannableEventBehavior, BehaviorType>("BehaviorType",
                                                                                           _ => BehaviorType.Pannable,
                                                                                           (_, __) =>{}) { PropertyCollection = propertyCollection } },
                { "Timestamp", new FuncProperty<PannableEventBehavior, double>("Timestamp",
                                                                                           behavior => behavior._timestamp,
                                                                                           (behavior, value) => behavior._timestamp = value) { PropertyCollection = propertyCollection } },
                { "Data", new FuncProperty<PannableEventBehavior, PanEventPayload>("Data",
                                                                                           behavior => behavior._payload,
                                                                                           (behavior, value) => behavior._payload = value) { PropertyCollection = propertyCollection } }
            };
            return propertyCollection;
        }        
    }

    /// <summary>
    /// Base for pan payloads. CreateDeepCopy delegates to CreateDerivedDeepCopy, so each subclass
    /// copies its own fields and the result keeps the derived type.
    /// </summary>
    public abstract class PanEventPayload : InteractionObjectBase, IClientSpaceConvertable, ICopyable<PanEventPayload> {
        protected abstract PanEventPayload CreateDerivedDeepCopy();

        public PanEventPayload CreateDeepCopy() {
            return CreateDerivedDeepCopy();
        }
        
        public abstract new object CreateDeepObjectCopy();

        public abstract void ConvertToClientCoordinates(ISpaceChanger spaceChanger);
    }
}
