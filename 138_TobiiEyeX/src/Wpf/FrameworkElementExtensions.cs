/*
 * Attaches a WpfInteractor to framework elements and navigates upward through the element tree
 * using FrameworkElement-typed parents, resolving window handles and top-level elements.
 * GetInteractor feeds ModifyBehavior, which forwards a behavior change to the interactor attached
 * to that element. Parent lookup skips non-FrameworkElement nodes, and GetAncestors and both
 * FindAncestor overloads build on it. GetTopLevelElement uses GetWindowHandle to find the highest
 * visual ancestor still hosted under the same window handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tobii.Interaction.Wpf
{
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// The owner type passed is WpfInteractor and the default is null, so elements never given
        /// one report no interactor.
        /// </summary>
        public static readonly DependencyProperty InteractorProperty
            = DependencyProperty.RegisterAttached("Interactor", typeof(WpfInteractor), typeof(WpfInteractor), new PropertyMetadata(default(WpfInteractor)));

        public static void SetInteractor(this FrameworkElement element, WpfInteractor interactor)
        {
            element.SetValue(InteractorProperty, interactor);
        }

        public static WpfInteractor GetInteractor(this FrameworkElement self)
        {
            return self.GetValue<WpfInteractor>(InteractorProperty);
        }

        internal static void ModifyBehavior<TBehavior>(this FrameworkElement element, Action<TBehavior> action)
            where TBehavior : class, IBehavior
        {
            var interactor = element.GetInteractor();
            // Elements with no attached interactor are left unchanged and the action never runs.
            if (interactor == null)
                return;

            InteractorExtensions.ModifyBehavior(interactor, action);
        }

        private static FrameworkElement GetParent(DependencyObject depObj)
        {
            var parent = DependencyObjectExtensions.GetParent(depObj);

            // Non-FrameworkElement nodes are skipped by recursing until a FrameworkElement or the
            // root is reached.
            var frameworkElementParent = parent as FrameworkElement;
            if (frameworkElementParent != null)
                return frameworkElementParent;

            if (parent == null)
                return null;

            return GetParent(parent);
        }

        public static FrameworkElement GetParent(this FrameworkElement self)
        {
            var visualParent = VisualTreeHelper.GetParent(self);
            var visualFrameworkElement = visualParent as FrameworkElement;
            if (visualFrameworkElement != null)
                return visualFrameworkElement;

            var logicalParent = LogicalTreeHelper.GetParent(self);
            var logicalFrameworkElement = logicalParent as FrameworkElement;
            if (logicalFrameworkElement != null)
                return logicalFrameworkElement;

            // A FrameworkElement parent from either tree wins first; only then does the climb pass
            // through a non-FrameworkElement visual parent, and through the logical one only if
            // there is no visual parent.
            if (visualParent != null)
                return GetParent(visualParent);

            if (logicalParent != null)
                return GetParent(logicalParent);

            return null;
        }

        public static IEnumerable<FrameworkElement> GetAncestors(this FrameworkElement self, bool includeSelf = false)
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

        public static FrameworkElement FindAncestor(this FrameworkElement self, Func<FrameworkElement, bool> condition)
        {
            return self.GetAncestors().FirstOrDefault(condition);
        }

        public static TElement FindAncestor<TElement>(this FrameworkElement self)
            where TElement : FrameworkElement
        {
            // The predicate already checks the type, so the cast cannot fail; null comes back when
            // no ancestor matches.
            return (TElement)FindAncestor(self, element => element is TElement);
        }

        public static FrameworkElement GetTopLevelElement(this FrameworkElement self)
        {
            if (self == null)
                return null;

            var windowHandle = self.GetWindowHandle();

            // When no window handle is found, the result is the containing Window, or null if
            // there is none.
            if (windowHandle == IntPtr.Zero)
                return self.GetTopLevelWindow();

            Func<FrameworkElement, FrameworkElement> findRecursive = null;
            findRecursive = element =>
            {
                var parent = VisualTreeHelper.GetParent(element);
                var frameworkParent = parent as FrameworkElement;
                if (frameworkParent != null)
                {
                    var elementWindowHandle = frameworkParent.GetWindowHandle();

                    // Climbs visual parents while they report the same window handle and returns
                    // the last element before the handle changes or the visual tree ends.
                    return elementWindowHandle != windowHandle ? element : findRecursive(frameworkParent);
                }

                return element;
            };

            return findRecursive(self);
        }

        public static Window GetTopLevelWindow(this FrameworkElement self)
        {
            return Window.GetWindow(self);
        }

        public static IntPtr GetWindowHandle(this FrameworkElement element)
        {
            var source = PresentationSource.FromVisual(element) as System.Windows.Interop.HwndSource;
            // With no HwndSource, the handle of the containing Window is used instead.
            return source != null ? source.Handle : WpfExtensions.GetHandle(element.GetTopLevelWindow());
        }
    }
}
