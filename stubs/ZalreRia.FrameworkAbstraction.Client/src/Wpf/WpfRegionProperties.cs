// Stands in for the eye-tracking framework client's gaze regions (see HostManager.cs): an element
// marked activatable is a region the host may activate by gaze; with no host, Activated is raised
// when a button is clicked.
using System.Windows;
using System.Windows.Controls.Primitives;

namespace ZalreRia.FrameworkAbstraction.Client.Wpf
{
    public static class WpfRegionProperties
    {
        public static readonly DependencyProperty IsActivatableProperty =
            DependencyProperty.RegisterAttached("IsActivatable", typeof(bool), typeof(WpfRegionProperties), new PropertyMetadata(false));

        public static readonly RoutedEvent ActivatedEvent =
            EventManager.RegisterRoutedEvent("Activated", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WpfRegionProperties));

        static WpfRegionProperties()
        {
            EventManager.RegisterClassHandler(typeof(ButtonBase), ButtonBase.ClickEvent,
                new RoutedEventHandler((sender, e) => ((UIElement)sender).RaiseEvent(new RoutedEventArgs(ActivatedEvent, sender))));
        }

        public static bool GetIsActivatable(DependencyObject element)
        {
            return (bool)element.GetValue(IsActivatableProperty);
        }

        public static void SetIsActivatable(DependencyObject element, bool value)
        {
            element.SetValue(IsActivatableProperty, value);
        }

        public static void AddActivatedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement)?.AddHandler(ActivatedEvent, handler);
        }

        public static void RemoveActivatedHandler(DependencyObject element, RoutedEventHandler handler)
        {
            (element as UIElement)?.RemoveHandler(ActivatedEvent, handler);
        }
    }
}
