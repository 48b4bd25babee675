/*
 * Keeps a tree of interactor nodes whose nodes are registered by id in the owning tree's
 * concurrent Nodes map, with child links stored in each node. A node caches its interactor's
 * bounds rectangle, Z and last update timestamp through Update. Relink moves the node under a new
 * parent by id. Delete unlinks the node from its parent and removes its whole subtree from the
 * map. RemoveOldInteractors walks the tree and deletes any subtree whose root was last updated
 * before a cut-off time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Foundation
{
    public class InvalidNodeDataException : Exception
    {
        public InvalidNodeDataException(string message) : base(message) { }
    }

    public class InteractorNode
    {
        public string Id { get; private set; }
        public InteractorNode Parent;
        public double Timestamp { get; private set; }
        public IInteractor Interactor { get; private set; }
        public Rectangle BoundsRect;
        public double Z { get; private set; }
        private readonly InteractorTree _interactorTree;
        private readonly Dictionary<string, InteractorNode> _children = new Dictionary<string, InteractorNode>();
        public InteractorNode(string id, InteractorTree interactorTree)
        {
            Id = id;
            _interactorTree = interactorTree;
            // TryAdd leaves an existing entry with the same id in place, so a duplicate node is
            // built but is not registered in the tree.
            _interactorTree.Nodes.TryAdd(Id, this);
        }

        public void Update(IInteractor interactor, double timestamp)
        {
            // Only data for this node's own id is accepted; a mismatch throws instead of
            // overwriting the cached state.
            if (Id != interactor.Id)
            {
                throw new InvalidNodeDataException("trying to update InteractorNode with unexpected Id");
            }
            Interactor = interactor;
            BoundsRect = interactor.Bounds.ToRectangleNoTypeCheck();
            Timestamp = timestamp;
            Z = interactor.Z;
        }

        public bool Relink(string parentId)
        {
            // The node is detached from its old parent first, so relinking under the same parent
            // does not hit the duplicate-key error from Dictionary.Add in AddChild.
            if (Parent != null)
            {
                Parent.RemoveChild(Id);
            }

            // "_RootId" marks a top-level node; it has no Parent.
            if (parentId == "_RootId")
            {
                Parent = null;
                return true;
            }

            // When the parent id is not in the tree, the method returns false and no parent lists
            // this node as a child.
            if (_interactorTree.TryGetNode(parentId, out Parent))
            {
                Parent.AddChild(this);
                return true;
            }
            return false;
        }

        private void RemoveChild(string id)
        {
            _children.Remove(id);
        }

        private void AddChild(InteractorNode childNode)
        {
            _children.Add(childNode.Id, childNode);
        }

        private void CascadeDelete()
        {
            // A failed removal means the node has already left the map, so the recursion stops
            // there. The children's dictionaries themselves are not cleared.
            if (!_interactorTree.Nodes.TryRemove(Id, out _))
            {
                return;
            }

            foreach (var child in GetChildren())
            {
                child.CascadeDelete();
            }
        }

        public void Delete()
        {
            if (Parent != null)
            {
                Parent.RemoveChild(Id);
            }
            CascadeDelete();
        }

        public IEnumerable<InteractorNode> GetChildren()
        {
            return _children.Values;
        }

        /// <summary>
        /// Returns false when this node was deleted. The out value is the oldest timestamp among
        /// the nodes that remain in this subtree. Example: kill time 100, node 150, children 120
        /// and 90: the child at 90 is deleted and the result is 120.
        /// </summary>
        public bool RemoveOldInteractors(double killTime, out double oldestInteractorAliveInTreeTimestamp)
        {
            oldestInteractorAliveInTreeTimestamp = Timestamp;
            if (Timestamp < killTime)
            {
                Delete();
                return false;
            }

            // The children are copied to an array because a child's Delete removes it from this
            // node's dictionary while the loop is still running.
            foreach (var child in GetChildren().ToArray())
            {
                if (child.RemoveOldInteractors(killTime, out var childOldestTimestamp))
                {
                    oldestInteractorAliveInTreeTimestamp = Math.Min(oldestInteractorAliveInTreeTimestamp, childOldestTimestamp);
                }
            }

            return true;
        }
    }
}
