/*
 * Walks WPF element trees, mixing visual and logical trees, to find parents, children, ancestors
 * and roots, and measures an element's on-screen rectangle for overlap tests. GetAncestors,
 * GetTopLevelElement and FindAncestor build on GetParent, and GetIndexOfChild builds on
 * GetOrderedChildren. Bounds come from PointToScreen, so they are in screen pixels and empty for
 * elements with no presentation source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Tobii.Interaction.Wpf
{
    internal static class DependencyObjectExtensions
    {
        public static TValue GetValue<TValue>(this DependencyObject self, DependencyProperty dp)
        {
            return (TValue)self.GetValue(dp);
        }

        public static DependencyObject GetParent(this DependencyObject self)
        {
            // Elements that are not Visual or Visual3D, such as content elements, have no visual
            // parent, so only the logical parent applies; a visual with no visual parent also
            // falls back to its logical parent.
            return (self is Visual || self is Visual3D ? VisualTreeHelper.GetParent(self) : null) ?? LogicalTreeHelper.GetParent(self);
        }

        public static IEnumerable<DependencyObject> GetChildren(this DependencyObject self)
        {
            if (self != null)
            {
                // A visual's children come only from the visual tree, even if it also has logical
                // children; a null node yields nothing.
                if (self is Visual || self is Visual3D)
                {
                    var count = VisualTreeHelper.GetChildrenCount(self);
                    for (int i = 0; i < count; i++)
                        yield return VisualTreeHelper.GetChild(self, i);
                }
                else
                {
                    foreach (var child in LogicalTreeHelper.GetChildren(self).Cast<DependencyObject>())
                        yield return child;
                }
            }
        }

        public static int GetIndexOfChild(this DependencyObject self, DependencyObject child)
        {
            // A null parent gives index 0 instead of throwing.
            if (self == null)
                return 0;

            var i = 0;
            // For panels the index is in z-order: children A with ZIndex 2 and B with ZIndex 0
            // give B index 0 and A index 1; ties keep tree order because OrderBy is stable.
            foreach (var item in self.GetOrderedChildren())
            {
                if (ReferenceEquals(item, child))
                    return i;
                i++;
            }

            throw new InvalidOperationException("The specified element is not a child of the specified parent.");
        }

        public static IEnumerable<DependencyObject> GetOrderedChildren(this DependencyObject self)
        {
            var children = self.GetChildren();
            if (self is Panel)
                children = children.Cast<UIElement>().OrderBy(child => Panel.GetZIndex(child));

            return children;
        }

        public static DependencyObject GetTopLevelElement(this DependencyObject self)
        {
            if (self == null)
                return null;

            var parent = self.GetParent();

            return parent != null ? parent.GetTopLevelElement() : self;
        }

        public static Rect GetContentBounds(this FrameworkElement self)
        {
            Rect rect;
            try
            {
                // PointToScreen throws InvalidOperationException when the element has no
                // presentation source, which is turned into an empty rectangle.
                rect = new Rect(self.PointToScreen(new Point(0, 0)), self.PointToScreen(new Point(self.ActualWidth, self.ActualHeight)));
            }
            catch (InvalidOperationException)
            {
                return Rect.Empty;
            }

            if (self.ActualWidth < 0 || self.ActualHeight < 0)
                return Rect.Empty;

            return rect;
        }

        public static bool IntersectsWith(this FrameworkElement self, FrameworkElement other)
        {
            if (other == null)
                return false;

            var otherBounds = other.GetContentBounds();
            if (otherBounds.IsEmpty)
                return false;

            return self.IntersectsWith(otherBounds);
        }

        public static bool IntersectsWith(this FrameworkElement self, Rect bounds)
        {
            if (self == null || PresentationSource.FromVisual(self) == null)
                return false;

            var selfBounds = self.GetContentBounds();

            if (selfBounds.IsEmpty || bounds.IsEmpty)
                return false;

            return selfBounds.IntersectsWith(bounds);
        }

        public static bool TryGetTopLevelWindow(this DependencyObject self, out Window window)
        {
            var topLevelElement = self.GetTopLevelElement();

            // When the climb ends at an Adorner, the search restarts from the element it adorns.
            if (topLevelElement is Adorner)
                return ((Adorner)topLevelElement).AdornedElement.TryGetTopLevelWindow(out window);

            window = topLevelElement as Window;

            return window != null;
        }

        public static IntPtr GetWindowHandle(this DependencyObject self)
        {
            Window topLevelWindow;
            // EnsureHandle creates the window's handle if it does not exist yet; IntPtr.Zero means
            // no Window was found.
            return self.TryGetTopLevelWindow(out topLevelWindow) ? new WindowInteropHelper(topLevelWindow).EnsureHandle() : IntPtr.Zero;
        }

        public static IEnumerable<DependencyObject> GetAncestors(this DependencyObject self, bool includeSelf = false)
        {
            if (self != null)
            {
                var element = includeSelf ? self : self.GetParent();
                while (element != null)
                {
                    yield return element;
                    element = element.GetParent();
                }
            }
        }

        public static DependencyObject FindAncestor(this DependencyObject self, Func<DependencyObject, bool> condition)
        {
            return self.GetAncestors().FirstOrDefault(condition);
        }

        public static DependencyObject FindChild(this DependencyObject self, Func<DependencyObject, bool> condition)
        {
            var children = self.GetChildren();
            var child = children.FirstOrDefault(condition);
            // Checks all direct children first, then searches each child's subtree in turn, so a
            // match one level down wins over a deeper one under an earlier sibling; GetChildren is
            // lazy, so the children are enumerated again for the second pass.
            return child ?? children.Select(child2 => child2.FindChild(condition)).FirstOrDefault(foundChild => foundChild != null);
        }
    }
}
