/*
 * An attached boolean property that, when set true on a FrameworkElement, adds a handler for the
 * Tobii WPF has-gaze-changed routed event so that the element takes keyboard focus when gaze lands
 * on it. Setting it false removes that handler again.
 */
using System.ComponentModel;
using System.Windows;
using Tobii.Interaction.Wpf;

namespace Tobii.EyeX.Interaction.UI.Common.Behaviors
{
    public static class FocusOnGaze
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool), typeof(FocusOnGaze),
                new FrameworkPropertyMetadata(default(bool)) { PropertyChangedCallback = FocusOnHasGazeChanged });

        public static void SetIsEnabled(this FrameworkElement element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        public static bool GetIsEnabled(this FrameworkElement element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        private static void FocusOnHasGazeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Design mode is skipped, so the designer makes no gaze subscriptions.
            if (DesignerProperties.GetIsInDesignMode(d))
                return;

            var elementOnWhichtheEventsAreAttached = d as FrameworkElement;
            // Targets that are not FrameworkElements are ignored, because the handler casts the
            // sender to FrameworkElement to call Focus.
            if (elementOnWhichtheEventsAreAttached == null) return;

            // An old value of true means a handler was added earlier. Removing it here keeps a
            // true, false, true sequence from stacking up handlers.
            if ((bool)e.OldValue)
            {
                Tobii.Interaction.Wpf.Behaviors.RemoveHasGazeChangedHandler(elementOnWhichtheEventsAreAttached, OnHasGazeChangedHandler);
            }

            if ((bool)e.NewValue)
            {
                Tobii.Interaction.Wpf.Behaviors.AddHasGazeChangedHandler(elementOnWhichtheEventsAreAttached, OnHasGazeChangedHandler);
            }
        }

        private static void OnHasGazeChangedHandler(object sender, HasGazeChangedRoutedEventArgs hasGazeChangedRoutedEventArgs)
        {
            // Only gaining gaze does anything, and losing gaze leaves focus where it is. Marking
            // the event handled makes handlers further along the route skip it, unless they ask
            // for handled events.
            if (hasGazeChangedRoutedEventArgs.HasGaze)
            {
                ((FrameworkElement)sender).Focus();
                hasGazeChangedRoutedEventArgs.Handled = true;
            }
        }
    }
}
