/*
 * Defines the attached properties and routed events that mark a WPF element as a gaze region, and
 * forwards each property change to the static WpfPropertiesController. The controller reports back
 * through RegionActivationCallback and RegionHasGazeCallback, which raise the bubbling Activated
 * and HasGazeChanged events on the element. XAML handlers and bindings therefore see gaze like
 * ordinary input. In the designer, no change is forwarded. The Get accessors return a default-like
 * value for a null object, and the Set accessors do nothing for one.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Tobii.GazeSelection.FrameworkAbstraction
{
    public static class WpfRegionProperties
    {
        /// <summary>
        /// Nullable so that unset (null) can be told apart from false. The change callback ignores
        /// a change to null, and ApplyState treats null as false.
        /// </summary>
        public static readonly DependencyProperty IsActivatableProperty =
            DependencyProperty.RegisterAttached("IsActivatable", typeof(bool?), typeof(WpfRegionProperties),
            new PropertyMetadata(null, IsActivatableChangedCallback));

        public static readonly DependencyProperty IsGazeAwareProperty =
            DependencyProperty.RegisterAttached("IsGazeAware", typeof(bool), typeof(WpfRegionProperties),
            new PropertyMetadata(false, IsGazeAwareChangedCallback));

        /// <summary>
        /// Has no change callback. RegionHasGazeCallback writes it before raising HasGazeChanged,
        /// so bindings on it update together with the event.
        /// </summary>
        public static readonly DependencyProperty HasGazeProperty =
            DependencyProperty.RegisterAttached("HasGaze", typeof(bool), typeof(WpfRegionProperties),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ActivationMethodProperty =
            DependencyProperty.RegisterAttached("ActivationMethod", typeof(string), typeof(WpfRegionProperties),
            new PropertyMetadata(string.Empty, ActivationMethodChangedCallback));

        /// <summary>
        /// Defaults to 0; no range check is made here, so any int set reaches the controller
        /// unchanged.
        /// </summary>
        public static readonly DependencyProperty DwellTimeProperty =
            DependencyProperty.RegisterAttached("DwellTime", typeof(int), typeof(WpfRegionProperties),
            new PropertyMetadata(0, DwellTimeChangedCallback));

        public static readonly DependencyProperty IsAlwaysInteractiveProperty =
            DependencyProperty.RegisterAttached("IsAlwaysInteractive", typeof(bool), typeof(WpfRegionProperties),
            new PropertyMetadata(false, IsAlwaysInteractiveChangedCallback));

        /// <summary>
        /// The metadata gives only a callback, so the default value is null.
        /// </summary>
        public static readonly DependencyProperty ActivatedCommandProperty =
            DependencyProperty.RegisterAttached("ActivatedCommand", typeof(ICommand), typeof(WpfRegionProperties),
            new PropertyMetadata(OnActivatedCommandChanged));

        public static readonly DependencyProperty ActivatedCommandParameterProperty =
            DependencyProperty.RegisterAttached("ActivatedCommandParameter", typeof(object), typeof(WpfRegionProperties),
            new PropertyMetadata(OnActivatedCommandParameterChanged));

        /// <summary>
        /// Bubbles, so a handler on an ancestor receives the activations of any region inside it.
        /// </summary>
        public static readonly RoutedEvent ActivatedEvent =
            EventManager.RegisterRoutedEvent("Activated", RoutingStrategy.Bubble,
            typeof(EventHandler<RoutedEventArgs>), typeof(WpfRegionProperties));

        public static readonly RoutedEvent HasGazeChangedEvent =
            EventManager.RegisterRoutedEvent("HasGazeChanged", RoutingStrategy.Bubble,
            typeof(EventHandler<HasGazeFocusChangedEventArgs>), typeof(WpfRegionProperties));

        /// <summary>
        /// Evaluated once when the class is initialized; a fresh DependencyObject is enough to ask
        /// whether the process runs inside a designer.
        /// </summary>
        private static readonly bool IsDesigner = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        /// <summary>
        /// Must be assigned before any of these properties changes outside the designer, because
        /// every change callback calls it without a null check.
        /// </summary>
        public static IWpfPropertiesController WpfPropertiesController { get; set; }

        public static bool GetIsActivatable(DependencyObject obj)
        {
            if (obj == null) { return false; }
            // Null and false both give false; only an explicit true gives true.
            return (obj.GetValue(IsActivatableProperty) as bool?) == true;
        }

        public static void SetIsActivatable(DependencyObject obj, bool value)
        {
            if (obj == null) { return; }
            obj.SetValue(IsActivatableProperty, value);
        }

        public static bool GetIsGazeAware(DependencyObject obj)
        {
            if (obj == null) { return false; }
            return (bool)obj.GetValue(IsGazeAwareProperty);
        }

        public static void SetIsGazeAware(DependencyObject obj, bool value)
        {
            if (obj == null) { return; }
            obj.SetValue(IsGazeAwareProperty, value);
        }

        public static bool GetHasGaze(DependencyObject obj)
        {
            if (obj == null) { return false; }
            return (bool)obj.GetValue(HasGazeProperty);
        }

        public static void SetHasGaze(DependencyObject obj, bool value)
        {
            if (obj == null) { return; }
            obj.SetValue(HasGazeProperty, value);
        }

        public static string GetActivationMethod(DependencyObject obj)
        {
            // Returns null for a null object, although the property's default is an empty string.
            if (obj == null) { return null; }
            return (string)obj.GetValue(ActivationMethodProperty);
        }

        public static void SetActivationMethod(DependencyObject obj, string value)
        {
            if (obj == null) { return; }
            obj.SetValue(ActivationMethodProperty, value);
        }

        public static int GetDwellTime(DependencyObject obj)
        {
            if (obj == null) { return 0; }
            return (int)obj.GetValue(DwellTimeProperty);
        }

        public static void SetDwellTime(DependencyObject obj, int value)
        {
            if (obj == null) { return; }
            obj.SetValue(DwellTimeProperty, value);
        }

        public static bool GetIsAlwaysInteractive(DependencyObject obj)
        {
            if (obj == null) { return false; }
            return (bool)obj.GetValue(IsAlwaysInteractiveProperty);
        }

        public static void SetIsAlwaysInteractive(DependencyObject obj, bool value)
        {
            if (obj == null) { return; }
            obj.SetValue(IsAlwaysInteractiveProperty, value);
        }

        public static ICommand GetActivatedCommand(DependencyObject obj)
        {
            if (obj == null) { return null; }
            return (ICommand)obj.GetValue(ActivatedCommandProperty);
        }

        public static void SetActivatedCommand(DependencyObject obj, ICommand value)
        {
            if (obj == null) { return; }
            obj.SetValue(ActivatedCommandProperty, value);
        }

        public static object GetActivatedCommandParameter(DependencyObject obj)
        {
            if (obj == null) { return null; }
            return obj.GetValue(ActivatedCommandParameterProperty);
        }

        public static void SetActivatedCommandParameter(DependencyObject obj, object parameter)
        {
            if (obj == null) { return; }
            obj.SetValue(ActivatedCommandParameterProperty, parameter);
        }

        /// <summary>
        /// Both helpers ignore a null element. The two-argument AddHandler leaves handledEventsToo
        /// false, so the handler misses Activated events marked handled further down the tree.
        /// </summary>
        public static void AddActivatedHandler(UIElement element, EventHandler<RoutedEventArgs> handler)
        {
            if (element == null) { return; }
            element.AddHandler(ActivatedEvent, handler);
        }

        public static void RemoveActivatedHandler(UIElement element, EventHandler<RoutedEventArgs> handler)
        {
            if (element == null) { return; }
            element.RemoveHandler(ActivatedEvent, handler);
        }

        public static void AddHasGazeChangedHandler(UIElement element, EventHandler<HasGazeFocusChangedEventArgs> handler)
        {
            if (element == null) { return; }
            element.AddHandler(HasGazeChangedEvent, handler);
        }

        public static void RemoveHasGazeChangedHandler(UIElement element, EventHandler<HasGazeFocusChangedEventArgs> handler)
        {
            if (element == null) { return; }
            element.RemoveHandler(HasGazeChangedEvent, handler);
        }

        /// <summary>
        /// Passed to the controller as the activation callback. The sender is cast directly to
        /// UIElement and becomes the source of a new Activated event.
        /// </summary>
        internal static void RegionActivationCallback(object sender, RoutedEventArgs eventArgs)
        {
            RaiseActivate((UIElement)sender);
        }

        /// <summary>
        /// Reuses the incoming event args: RoutedEvent is switched to HasGazeChanged, HasGaze is
        /// stored on the element first, and the same object is then raised. Handlers therefore read
        /// a HasGaze property that already matches the event. A sender that is not a UIElement is
        /// ignored.
        /// </summary>
        internal static void RegionHasGazeCallback(object sender, HasGazeFocusChangedEventArgs eventArgs)
        {
            UIElement element = sender as UIElement;
            if (element != null)
            {
                eventArgs.RoutedEvent = HasGazeChangedEvent;
                SetHasGaze(element, eventArgs.HasGaze);
                element.RaiseEvent(eventArgs);
            }
        }

        private static void IsActivatableChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            // Only FrameworkElements are forwarded; setting the property on any other
            // DependencyObject stores the value but reaches no controller.
            FrameworkElement element = dependencyObject as FrameworkElement;
            if (element == null) { return; }

            // A non-bool new value means the property was cleared back to null, and nothing is
            // forwarded. Setting true calls SetIsActivatable(true) and adds
            // RegionActivationCallback; setting false calls SetIsActivatable(false) and removes
            // it.
            if (!(eventArgs.NewValue is bool)) { return; }
            
            if (!IsDesigner)
            {
                bool isActivatable = (bool)eventArgs.NewValue;
                WpfPropertiesController.SetIsActivatable(element, isActivatable);

                if (isActivatable)
                {
                    WpfPropertiesController.AddActivationCallback(element, RegionActivationCallback);
                }
                else
                {
                    WpfPropertiesController.RemoveActivationCallback(element, RegionActivationCallback);
                }
            }
        }

        private static void IsGazeAwareChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            FrameworkElement element = dependencyObject as FrameworkElement;
            if (element == null) { return; }

            if (!(eventArgs.NewValue is bool)) { return; }
            
            if (!IsDesigner)
            {
                // Mirrors IsActivatable: true sets the flag and adds RegionHasGazeCallback, and
                // false removes it. Because the default is false and callbacks run only on change,
                // an element that never sets the property never reaches the controller from here.
                bool isGazeAware = (bool)eventArgs.NewValue;
                WpfPropertiesController.SetIsGazeAware(element, isGazeAware);

                if (isGazeAware)
                {
                    WpfPropertiesController.AddHasGazeCallback(element, RegionHasGazeCallback);
                }
                else
                {
                    WpfPropertiesController.RemoveHasGazeCallback(element, RegionHasGazeCallback);
                }
            }
        }

        private static void ActivationMethodChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            FrameworkElement element = dependencyObject as FrameworkElement;
            if (element == null) { return; }

            if (!IsDesigner)
            {
                // No type check here, so a null method is forwarded as null; the bool and int
                // callbacks instead skip values of the wrong type.
                string activationMethod = eventArgs.NewValue as string;
                WpfPropertiesController.SetActivationMethod(element, activationMethod);
            }
        }

        private static void DwellTimeChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            FrameworkElement element = dependencyObject as FrameworkElement;
            if (element == null) { return; }

            if (!(eventArgs.NewValue is int)) { return; }
            
            if (!IsDesigner)
            {
                // For example, setting DwellTime to 800 forwards SetDwellTime(element, 800);
                // setting the same value again raises no change and forwards nothing.
                int dwellTime = (int)eventArgs.NewValue;
                WpfPropertiesController.SetDwellTime(element, dwellTime);
            }
        }

        private static void IsAlwaysInteractiveChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            FrameworkElement element = dependencyObject as FrameworkElement;
            if (element == null) { return; }

            if (!(eventArgs.NewValue is bool)) { return; }
            
            if (!IsDesigner)
            {
                // Forwarded on every change, true or false, with no callbacks added or removed.
                bool isAlwaysInteractive = (bool)eventArgs.NewValue;
                WpfPropertiesController.SetIsAlwaysInteractive(element, isAlwaysInteractive);
            }
        }

        private static void OnActivatedCommandChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            FrameworkElement element = dependencyObject as FrameworkElement;
            if (element == null) { return; }

            if (!IsDesigner)
            {
                // A null command, from clearing the property, is forwarded as null.
                ICommand command = eventArgs.NewValue as ICommand;
                WpfPropertiesController.SetActivatedCommand(element, command);
            }
        }

        private static void OnActivatedCommandParameterChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs eventArgs)
        {
            FrameworkElement element = dependencyObject as FrameworkElement;
            if (element == null) { return; }

            if (!IsDesigner)
            {
                // The parameter is forwarded as it is, of any type or null.
                object parameter = eventArgs.NewValue;
                WpfPropertiesController.SetActivatedCommandParameter(element, parameter);
            }
        }

        private static void RaiseActivate(UIElement element)
        {
            if (element == null) { return; }

            // The element is both the target and the Source of the new args, so handlers further
            // up the tree can tell which region was activated.
            element.RaiseEvent(new RoutedEventArgs(ActivatedEvent, element));
        }
    }
}
