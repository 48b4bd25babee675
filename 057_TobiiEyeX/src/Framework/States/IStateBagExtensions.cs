using System;
using System.Linq;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States.Helpers;


namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Extension methods for <see cref="IStateBag"/> allowing navigation to certain parts of the sub-tree it represents, or retrieval of values stored
    /// in the sub-tree.
    /// </summary>
    public static class IStateBagExtensions
    {
        /// <summary>
        /// Tries to retrieve the sub-bag at path <paramref name="path"/> of the <see cref="IStateBag"/>
        /// <paramref name="bag"/>, which represents a node of a tree.
        /// The path is only allowed to be longer than the path of the root, but not the same length or shorter.
        /// If path <paramref name="path"/> is pointing to a node within the sub tree, the returned <see cref="IStateBag"/> will point
        /// at this node, and its <see cref="IStateBag.RepresentsNode"/> property will be <paramref name="path"/>.
        /// </summary>
        /// <param name="bag"> </param>
        /// <param name="path"> </param>
        /// <returns> <see cref="IStateBag"/> representing the node at path <paramref name="path"/> in the tree if it
        /// exists, otherwise null. </returns>
        public static IStateBag GetNode(this IStateBag bag, PropertyPath path)
        {
            // A path outside this bag's subtree gives null.
            if (!bag.RepresentsNode.RepresentsSupersetOf(path))
            {
                return null;
            }
            // The same path returns this bag itself, not a copy.
            if (bag.RepresentsNode.Path.Equals(path.Path))
            {
                return bag;
            }
            IProperty property;
            // If the root leaf is missing, there is no subtree to search and null is returned.
            if (!bag.Data.TryGetProperty(bag.RepresentsNode.Leaf().Path, out property) || property == null)
            {
                return null;
            }
            var propertyBag = property.Value as IPropertyBag;
            if (propertyBag == null)
            {
                return null;
            }
            var propertyToRetrieve = path.Leaf().Path;
            // Removes the root path and its dot, then splits the rest. For example, root "a.b" and
            // path "a.b.c.d" give ["c","d"].
            var pathParts = (bag.RepresentsNode.IsEmpty() ? path.Path : path.Path.Remove(0, bag.RepresentsNode.Path.Length + 1)).Split(new[] { '.' }, int.MaxValue);
            for (var i = 0; i < pathParts.Length; i++)
            {
                var pathPart = pathParts[i];
                IProperty foundProperty;
                if (propertyBag.TryGetProperty(pathPart, out foundProperty))
                {
                    // Reaching the last segment wraps only the found property in a new bag rooted
                    // at path. That property is the same instance, not a copy.
                    if (i + 1 == pathParts.Length && pathPart.Equals(propertyToRetrieve))
                    {
                        return new StateBag(path, new MutablePropertyBag(new[] { foundProperty }));
                    }
                    // A non-bag value in the middle of the path means the path cannot continue.
                    var nextPropertyBag = foundProperty.Value as IPropertyBag;
                    if (nextPropertyBag == null)
                    {
                        return null;
                    }
                    propertyBag = nextPropertyBag;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries to remove node at path <paramref name="path"/> of the <see cref="IStateBag"/>
        /// <paramref name="bag"/>, which represents a node of a tree.
        /// The path is only allowed to be longer than the path of the root, but not the same length or shorter.
        /// If path <paramref name="path"/> is pointing to a node within the sub tree, it will be removed as part of this call.
        /// </summary>
        /// <param name="bag"> </param>
        /// <param name="path"> </param>
        /// <returns> A new <see cref="IStateBag"/> representing the removed node at path <paramref name="path"/> in the tree
        /// before it was removed, if it existed, otherwise null. </returns>
        public static IStateBag RemoveNodeAtPath(this IStateBag bag, PropertyPath path)
        {
            if (!bag.RepresentsNode.RepresentsSupersetOf(path))
            {
                return null;
            }
            if (bag.RepresentsNode.Path.Equals(path.Path))
            {
                throw new ArgumentException("Cannot remove state bag from itself");
            }
            var propertyToRetrieve = path.Leaf().Path;
            // Unlike GetNode, this handles an empty root by splitting the whole path.
            var propertyBag = bag.Data.GetValueLean<IPropertyBag>(bag.RepresentsNode.Leaf().Path);
            var pathParts = (bag.RepresentsNode.IsEmpty() ? path.Path : path.Path.Remove(0, bag.RepresentsNode.Path.Length + 1)).Split(new[] { '.' }, int.MaxValue);
            for (var i = 0; i < pathParts.Length; i++)
            {
                var pathPart = pathParts[i];
                IProperty foundProperty;
                if (propertyBag.TryGetProperty(pathPart, out foundProperty))
                {
                    if (i + 1 == pathParts.Length && pathPart.Equals(propertyToRetrieve))
                    {
                        // Only a MutablePropertyBag can have a property removed; any other bag
                        // type throws instead of returning null.
                        MutablePropertyBag mutablePropertyBag = propertyBag as MutablePropertyBag;
                        if (mutablePropertyBag == null)
                        {
                            throw new System.Data.ReadOnlyException("Cannot modify read-only property bag type: " + propertyBag.GetType() + ". Must be MutablePropertyBag in order to remove node");
                        }
                        if (mutablePropertyBag.Remove(foundProperty.Name))
                        {
                            // The returned bag holds the property that was detached, so the caller
                            // gets the value as it was before removal.
                            return new StateBag(path, new MutablePropertyBag(new[] { foundProperty }));
                        }
                        return null;
                    }
                    var nextPropertyBag = foundProperty.Value as IPropertyBag;
                    if (nextPropertyBag == null)
                    {
                        return null;
                    }
                    propertyBag = nextPropertyBag;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries to set the node at path <paramref name="path"/> of the <see cref="IStateBag"/>
        /// <paramref name="bag"/>, which represents a node of a tree, to represent path <paramref name="nodeToSet"/>.
        /// The path is only allowed to be longer than the path of the root, but not the same length or shorter.
        /// If path <paramref name="path"/> is pointing to a node within the sub tree, and <paramref name="nodeToSet"/>
        /// represents a node at the end of a path with the same type leaf as at path <paramref name="path"/>,
        /// the value at path <paramref name="path"/> will be set to the value of <paramref name="nodeToSet"/>
        /// </summary>
        /// <param name="path"></param>
        /// <param name="nodeToSet"></param>
        /// <param name="bag"></param>
        /// <returns>True if node was set, otherwise false.</returns>
        public static bool SetNodeAtPath(this IStateBag bag, PropertyPath path, IStateBag nodeToSet)
        {
            if (!bag.RepresentsNode.RepresentsSupersetOf(path))
            {
                return false;
            }
            // Setting at the root replaces the root leaf's value from nodeToSet. nodeToSet's full
            // path is used as the property name, so it is meant to be a single-segment node.
            if (bag.RepresentsNode.Path.Equals(path.Path))
            {
                return bag.Data.TryGetProperty(bag.RepresentsNode.Leaf().Path, out var existingProperty) &&
                       nodeToSet.Data.TryGetProperty(nodeToSet.RepresentsNode.Path, out var propertyToSet) &&
                       SetPropertyValueOnBag(bag.Data, existingProperty, propertyToSet);
            }
            var propertyToRetrieve = path.Leaf().Path;
            var propertyBag = bag.Data.GetValueLean<IPropertyBag>(bag.RepresentsNode.Leaf().Path);
            var pathParts = (bag.RepresentsNode.IsEmpty() ? path.Path : path.Path.Remove(0, bag.RepresentsNode.Path.Length + 1)).Split(new[] { '.' }, int.MaxValue);
            for (var i = 0; i < pathParts.Length; i++)
            {
                var pathPart = pathParts[i];
                if (propertyBag.TryGetProperty(pathPart, out var foundProperty))
                {
                    if (i + 1 == pathParts.Length && pathPart.Equals(propertyToRetrieve))
                    {
                        return nodeToSet.Data.TryGetProperty(nodeToSet.RepresentsNode.Path, out var propertyToSet) &&
                               SetPropertyValueOnBag(propertyBag, foundProperty, propertyToSet);
                    }
                    var nextPropertyBag = foundProperty.Value as IPropertyBag;
                    if (nextPropertyBag == null)
                    {
                        return false;
                    }
                    propertyBag = nextPropertyBag;
                }
                else
                {
                    // A missing segment is created only in a mutable bag; a read-only bag returns
                    // false without changing anything.
                    if (!(propertyBag is IMutablePropertyBag mutablePropertyBag))
                    {
                        return false;
                    }
                    foundProperty = mutablePropertyBag.GetOrCreateProperty(pathPart);
                    if (i + 1 == pathParts.Length && pathPart.Equals(propertyToRetrieve))
                    {
                        return nodeToSet.Data.TryGetProperty(nodeToSet.RepresentsNode.Path, out var propertyToSet) && SetPropertyValueOnBag(propertyBag, foundProperty, propertyToSet);
                    }
                    // A missing middle segment gets a new empty bag, so intermediate nodes are
                    // created as needed. Because they are created before the final set is tried, a
                    // failed set can leave these new empty nodes behind.
                    var newPropertyBag = new MutablePropertyBag();
                    foundProperty.Value = newPropertyBag;
                    propertyBag = newPropertyBag;
                }
            }
            return false;
        }

        private static bool SetPropertyValueOnBag(IPropertyBag bag, IProperty existingProperty, IProperty propertyToSet)
        {
            // A compatible type overwrites the value in place. Otherwise, only a mutable bag can
            // swap the property for one of the new type.
            if (propertyToSet.ValueType.Is(existingProperty.ValueType))
            {
                existingProperty.Value = propertyToSet.Value;
                return true;
            }
            if (bag is MutablePropertyBag mutablePropertyBag)
            {
                mutablePropertyBag.Remove(existingProperty.Name);
                mutablePropertyBag.CreateProperty(propertyToSet.Name, propertyToSet.Value);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tries to retrieve the value of type <typeparamref name="TValue"/> at path <paramref name="path"/> of the <see cref="IStateBag"/> <paramref name="bag"/>.
        /// </summary>
        /// <typeparam name="TValue"> The value type. </typeparam>
        /// <param name="bag"> The root node of the tree of state bags. </param>
        /// <param name="path"> The path to retrieve value from. </param>
        /// <returns></returns>
        /// <exception cref="StateNotFoundException"></exception>
        public static TValue GetValue<TValue>(this IStateBag bag, PropertyPath path)
        {
            // Any failure, whether the path is missing or the conversion fails, comes out as
            // StateNotFoundException.
            if (!bag.TryGetValue(out TValue value, path))
            {
                throw new StateNotFoundException(path);
            }
            return value;
        }

        /// <summary>
        /// Tries to retrieve the value of type <typeparamref name="TValue"/> at path <paramref name="path"/> of the <see cref="IStateBag"/> <paramref name="bag"/>.
        /// Returns the fallback value if not found.
        /// </summary>
        /// <typeparam name="TValue">The value type.</typeparam>
        /// <param name="bag">The root node of the tree of state bags.</param>
        /// <param name="path"> The path to retrieve value from. </param>
        /// <param name="fallbackValue"> The value to return if the state path does not contain a value.</param>
        /// <returns></returns>
        public static TValue GetValueOrFallback<TValue>(this IStateBag bag, PropertyPath path, TValue fallbackValue)
        {
            if (!bag.TryGetValue(out TValue value, path))
            {
                return fallbackValue;
            }
            return value;
        }

        /// <summary>
        /// The parts are joined into one PropertyPath; for example, ("a","b") is treated as path
        /// a.b.
        /// </summary>
        public static TValue GetValue<TValue>(this IStateBag self, params string[] pathParts)
        {
            return self.GetValue<TValue>(pathParts.AsEnumerable());
        }

        public static TValue GetValue<TValue>(this IStateBag self, System.Collections.Generic.IEnumerable<string> pathParts)
        {
            return self.GetValue<TValue>(new PropertyPath(pathParts));
        }

        /// <summary>
        /// Tries to retrieve the value of type <typeparamref name="TValue"/> at path <paramref name="path"/> of the <see cref="IStateBag"/> <paramref name="bag"/>.
        /// </summary>
        /// <typeparam name="TValue"> The value type. </typeparam>
        /// <param name="bag"> The root node of the tree of state bags. </param>
        /// <param name="value"> The value corresponding to the path </param>
        /// <param name="path"> The path to retrieve value from. </param>
        /// <returns>True if a value could be retrieved, otherwise false</returns>
        public static bool TryGetValue<TValue>(this IStateBag bag, out TValue value, PropertyPath path)
        {
            var node = bag.GetNode(path);
            if (node != null)
            {
                try
                {
                    if (node.Data.TryGetProperty(path.Leaf().Path, out var property))
                    {
                        // A nested bag is turned into a TValue that implements
                        // IPropertyBagFactory. TValue needs a parameterless constructor, which may
                        // be non-public.
                        if (property.ValueType == typeof(IPropertyBag) && typeof(TValue).GetInterfaces().Contains(typeof(IPropertyBagFactory)))
                        {
                            var retVal = (TValue)Activator.CreateInstance(typeof(TValue), true);
                            ((IPropertyBagFactory)retVal).FromPropertyBag((IPropertyBag)property.Value);
                            value = retVal;
                            return true;
                        }
                        value = property.GetConvertedValue<TValue>();
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }

            value = default;
            return false;
        }

        public static bool TryGetValue<TValue>(this IStateBag bag, out TValue value, params string[] pathParts)
        {
            return bag.TryGetValue(out value, pathParts.AsEnumerable());
        }

        public static bool TryGetValue<TValue>(this IStateBag bag, out TValue value, System.Collections.Generic.IEnumerable<string> pathParts)
        {
            return bag.TryGetValue(out value, new PropertyPath(pathParts));
        }

        public static void SetValue<T>(this IStateBag bag, PropertyPath path, T value)
        {
            // The new bag is rooted at the leaf alone, which matches how SetNodeAtPath looks up
            // nodeToSet by its own path.
            var leaf = path.Leaf();
            var propertyBagBuilder = new PropertyBagBuilder();
            propertyBagBuilder.Add(path.Leaf().Path, value);
            var foundSubBag = new StateBag(leaf, propertyBagBuilder.Build());
            // The bool result is dropped, so a failed set goes unreported.
            bag.SetNodeAtPath(path, foundSubBag);
        }

        public static bool IsRepresentingNode(this IStateBag self, params string[] pathParts)
        {
            return self.IsRepresentingNode(pathParts.AsEnumerable());
        }

        public static bool IsRepresentingNode(this IStateBag self, System.Collections.Generic.IEnumerable<string> pathParts)
        {
            var pathToCheck = new PropertyPath(pathParts);
            // This compares the full path, not whether one path is a prefix of the other.
            return pathToCheck.Equals(self.RepresentsNode);
        }
    }
}
