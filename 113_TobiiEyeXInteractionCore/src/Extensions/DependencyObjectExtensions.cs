/*
 * Searches the WPF visual tree below or above a given element. Downward searches either recurse
 * depth-first and stop at the first hit, or walk breadth-first with a queue and collect every hit,
 * optionally not descending below a match. Upward searches follow VisualTreeHelper.GetParent,
 * starting from the element itself. The recursive and upward searches treat a null start as
 * nothing found, while the queue-based searches pass their root straight to VisualTreeHelper.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Tobii.EyeX.Interaction.Core.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Searches depth-first. A child that is not a T is searched recursively, and the first hit
        /// ends the loop. A T child is returned at once when childName is null or empty; otherwise
        /// it is returned only if it is a FrameworkElement with that Name.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;

            T foundChild = null;

            var childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (!(child is T t))
                {
                    foundChild = FindChild<T>(child, childName);
                    if (foundChild == null) continue;

                    break;
                }

                if (!string.IsNullOrEmpty(childName))
                {
                    // A T child whose name differs is skipped without searching its own subtree,
                    // so a matching descendant below it is not found.
                    if (!(child is FrameworkElement frameworkElement) || frameworkElement.Name != childName)
                    {
                        continue;
                    }
                    foundChild = (T)child;
                    break;
                }

                foundChild = t;
                break;
            }

            return foundChild;
        }

        /// <summary>
        /// Returns the first T in pre-order. Because T is only constrained to a class, an interface
        /// type can be sought.
        /// </summary>
        public static T FindChildDepthFirst<T>(this DependencyObject instance) where T : class
        {
            if (instance == null)
            {
                return null;
            }

            var numChildren = VisualTreeHelper.GetChildrenCount(instance);
            for (var i = 0; i < numChildren; ++i)
            {
                var child = VisualTreeHelper.GetChild(instance, i);
                var asT = child as T;

                if (asT != null)
                {
                    return asT;
                }
                else
                {
                    asT = child.FindChildDepthFirst<T>();
                    if (asT != null)
                    {
                        return asT;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Compares references against descendants only, so passing the instance itself as
        /// objectToCheck gives false unless it also appears below itself.
        /// </summary>
        public static bool HasChild(this DependencyObject instance, DependencyObject objectToCheck)
        {
            if (instance == null)
            {
                return false;
            }

            var numChildren = VisualTreeHelper.GetChildrenCount(instance);
            for (var i = 0; i < numChildren; ++i)
            {
                var child = VisualTreeHelper.GetChild(instance, i);
                if (objectToCheck == child) { return true; }
                if (child.HasChild(objectToCheck)) { return true; }

            }
            return false;
        }

        public static bool HasChildOfType<T>(this DependencyObject instance)
        {
            if (instance == null)
            {
                return false;
            }

            var numChildren = VisualTreeHelper.GetChildrenCount(instance);
            for (var i = 0; i < numChildren; ++i)
            {
                var child = VisualTreeHelper.GetChild(instance, i);
                if (child is T) { return true; }
                if (child.HasChildOfType<T>()) { return true; }

            }
            return false;
        }

        /// <summary>
        /// The check includes the instance itself, so an element that is already a T returns true
        /// without looking at parents.
        /// </summary>
        public static bool HasParentOrSelfOfType<T>(this DependencyObject instance)
        {
            var parent = instance;
            while (parent != null)
            {
                if (parent is T) { return true; }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return false;
        }

        public static T FirstParentOrSelfOfType<T>(this DependencyObject instance) where T : class
        {
            var parent = instance;

            while (parent != null)
            {
                if (parent is T) {
                    return parent as T;
                }
                // The walk ends with null at any object that is not a Visual or Visual3D, since
                // VisualTreeHelper.GetParent accepts only those.
                if (parent is Visual || parent is Visual3D)
                {
                    parent = VisualTreeHelper.GetParent(parent);
                } else
                {
                    return null;
                }

            }
            return null;
        }

        public static dynamic DataContextForFirstParentOfType<T>(this DependencyObject instance) where T : class
        {
            // Declared dynamic so DataContext is bound at run time on whatever T the walk stops
            // at. T must expose a DataContext member, or the runtime binder throws.
            dynamic parent = instance;
            while (parent != null)
            {
                if (parent is T)
                {
                    return parent.DataContext;
                }

                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// Breadth-first, so results come level by level, and the root itself is never tested. With
        /// pruning, a Grid holding a matching Border that holds a matching TextBlock yields only
        /// the Border.
        /// </summary>
        public static IEnumerable<DependencyObject> FindChildren(this DependencyObject root, Predicate<DependencyObject> predicate, bool pruneSearchWhenFound)
        {
            var result = new List<DependencyObject>();
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                var source = queue.Dequeue();

                var childrenCount = VisualTreeHelper.GetChildrenCount(source);

                for (var index = 0; index < childrenCount; index++)
                {
                    var child = VisualTreeHelper.GetChild(source, index);

                    if (predicate(child))
                    {
                        result.Add(child);

                        if (pruneSearchWhenFound)
                        {
                            continue;
                        }
                    }

                    queue.Enqueue(child);
                }
            }

            return result;
        }

        public static IEnumerable<DependencyObject> FindVisibleChildren(this DependencyObject root, Predicate<DependencyObject> predicate, bool pruneSearchWhenFound)
        {
            var result = new List<DependencyObject>();
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                var source = queue.Dequeue();

                // Children are examined only under a Visible UIElement, so a Collapsed or Hidden
                // node hides its whole subtree, and a non-UIElement root yields nothing.
                if(source is UIElement && (source as UIElement).Visibility == Visibility.Visible) { 

                    var childrenCount = VisualTreeHelper.GetChildrenCount(source);

                    for (var index = 0; index < childrenCount; index++)
                    {
                        var child = VisualTreeHelper.GetChild(source, index);

                        // A match that is not visible is not collected but is still queued; the
                        // check above then stops the descent there.
                        if (predicate(child) && child is UIElement && (child as UIElement).Visibility == Visibility.Visible)
                        {
                            result.Add(child);

                            if (pruneSearchWhenFound)
                            {
                                continue;
                            }
                        }

                        queue.Enqueue(child);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Each result is cast to T, so the predicate must accept only T instances. Pruning
        /// defaults to true here.
        /// </summary>
        public static void IterateChildren<T>(this DependencyObject root, Predicate<DependencyObject> predicate, Action<T> onChildFound, bool pruneSearchWhenFound = true) where T : DependencyObject
        {
            foreach (var obj in root.FindChildren(predicate, pruneSearchWhenFound))
            {
                onChildFound((T)obj);
            }
        }
    }
}
