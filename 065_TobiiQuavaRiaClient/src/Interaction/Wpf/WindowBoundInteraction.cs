/*
 * Attaches gaze-interaction settings and routed events to WPF elements through static attached
 * properties, and turns elements whose IsInteractionRegion becomes true into registered regions.
 * Each public accessor first checks that the caller is on the element's dispatcher thread, then
 * reads the value directly or writes it through one shared shim. Changes to IsInteractionRegion
 * and Command made before Init are held in two static collections. Init replays them into Regions,
 * first the visuals and then their commands, and sets _initialized so later changes go to Regions
 * at once. Close only clears that flag, so changes made after it are queued again until the next
 * Init.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Tobii.QuavaRia.Client.Utilities;

namespace Tobii.QuavaRia.Client.Interaction.Wpf
{
    public static class WindowBoundInteraction
    {
        /// <summary>
        /// The setters write values and the two change callbacks acknowledge them through this
        /// single shim instance. SetActivationMethod is the one setter that writes with
        /// DependencyObject.SetValue instead.
        /// </summary>
        private static readonly IDependencyPropertyShim _propertyShim = new DependencyPropertyShim();

        /// <summary>
        /// Groups the properties under one category in the designer's property grid through the
        /// Category attributes below.
        /// </summary>
        private const string _propertyCategoryName = "Tobii Interaction";

        /// <summary>
        /// Decides whether region and command changes are queued or applied to Regions right away.
        /// It is set by Init and cleared by Close, and a second Init without a Close between them
        /// throws.
        /// </summary>
        private static bool _initialized = false;

        
        /// <summary>
        /// Visuals whose IsInteractionRegion became true before Init. The Contains check keeps a
        /// visual from being queued twice, and Init empties the list after it registers them.
        /// </summary>
        private static readonly List<Visual> _regionsToAdd = new List<Visual>();
        /// <summary>
        /// Latest command per visual set before Init, where a later assignment replaces an earlier
        /// one and a null assignment removes the entry. Entries whose visual has no region at Init
        /// are discarded when the dictionary is cleared.
        /// </summary>
        private static readonly Dictionary<Visual, ICommand> _commandsToAdd = new Dictionary<Visual, ICommand>();
        /// <summary>
        /// FocusEnter and FocusLeave bubble from the raised element to its ancestors. They are
        /// declared with RoutedEventHandler, but RaiseFocusEnter and RaiseFocusLeave pass
        /// RoutedRegionFocusEventArgs, which carry the other region.
        /// </summary>
        public static readonly RoutedEvent FocusEnterEvent = EventManager.RegisterRoutedEvent("FocusEnter", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowBoundInteraction));
        public static readonly RoutedEvent FocusLeaveEvent = EventManager.RegisterRoutedEvent("FocusLeave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowBoundInteraction));
        /// <summary>
        /// Activate is declared with the generic EventHandler&lt;RoutedActivateEventArgs&gt;, so
        /// handlers receive the activation source without a cast.
        /// </summary>
        public static readonly RoutedEvent ActivateEvent = EventManager.RegisterRoutedEvent("Activate", RoutingStrategy.Bubble, typeof(EventHandler<RoutedActivateEventArgs>), typeof(WindowBoundInteraction));
        /// <summary>
        /// Nullable so that null means not set, false excludes the object explicitly and true marks
        /// a region. The property does not inherit, and its change callback performs the
        /// registration.
        /// </summary>
        public static readonly DependencyProperty IsInteractionRegionProperty = DependencyProperty.RegisterAttached("IsInteractionRegion", typeof(bool?), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnIsInteractionRegionChanged));
        /// <summary>
        /// The properties using FrameworkPropertyMetadataOptions.Inherits flow down the element
        /// tree. A value set on a container applies to each descendant that does not set its own,
        /// and a null result means no ancestor set it.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached("IsEnabled", typeof(bool?), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, null));
        public static readonly DependencyProperty IgnoreCommandBindingProperty = DependencyProperty.RegisterAttached("IgnoreCommandBinding", typeof(bool?), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, null));
        /// <summary>
        /// HasFocus and IsActivating are plain bools that default to false and do not inherit, so
        /// each element reports only its own state.
        /// </summary>
        public static readonly DependencyProperty HasFocusProperty = DependencyProperty.RegisterAttached("HasFocus", typeof(bool), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));
        public static readonly DependencyProperty IsActivatingProperty = DependencyProperty.RegisterAttached("IsActivating", typeof(bool), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));
        /// <summary>
        /// Only this property and IsInteractionRegion have change callbacks, and this one forwards
        /// command swaps to the matching region.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.RegisterAttached("Command", typeof(ICommand), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata((ICommand)null, FrameworkPropertyMetadataOptions.None, OnCommandChanged));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.RegisterAttached("CommandParameter", typeof(object), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, null));
        public static readonly DependencyProperty CommandTargetProperty = DependencyProperty.RegisterAttached("CommandTarget", typeof(IInputElement), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, null));
        public static readonly DependencyProperty DwellTimeProperty = DependencyProperty.RegisterAttached("DwellTime", typeof(TimeSpan?), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, null));
        public static readonly DependencyProperty CanActivateProperty = DependencyProperty.RegisterAttached("CanActivate", typeof(bool?), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, null));
        public static readonly DependencyProperty HideFeedbackIndicatorProperty = DependencyProperty.RegisterAttached("HideFeedbackIndicator", typeof(bool?), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, null));
        public static readonly DependencyProperty AlwaysInteractiveProperty = DependencyProperty.RegisterAttached("AlwaysInteractive", typeof(bool?), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, null));
        public static readonly DependencyProperty ActivationMethodProperty = DependencyProperty.RegisterAttached("ActivationMethod", typeof(ActivationMethod?), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, null));
        public static readonly DependencyProperty IsModallyExclusiveProperty = DependencyProperty.RegisterAttached("IsModallyExclusive", typeof(bool?), typeof(WindowBoundInteraction), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, null));

        #region FocusEnterEvent

        /// <summary>
        /// The cast runs after the thread check, so a DependencyObject that is not a UIElement
        /// passes the check and then fails with InvalidCastException. The same holds for every Add
        /// and Remove handler method below.
        /// </summary>
        public static void AddFocusEnterHandler(DependencyObject o, RoutedEventHandler handler)
        {
            ThrowIfWrongThread(o);
            ((UIElement)o).AddHandler(FocusEnterEvent, handler);
        }

        public static void RemoveFocusEnterHandler(DependencyObject o, RoutedEventHandler handler)
        {
            ThrowIfWrongThread(o);
            ((UIElement)o).RemoveHandler(FocusEnterEvent, handler);
        }

        /// <summary>
        /// Called from the interaction code when a region gains focus. fromRegion is the region
        /// that focus came from and travels in the event args.
        /// </summary>
        internal static void RaiseFocusEnter(UIElement element, IFeedbackApplicable fromRegion)
        {
            ThrowIfWrongThread(element);
            // The element is both the raiser and the original source, so ancestors see it as the
            // source while the event bubbles.
            element.RaiseEvent(new RoutedRegionFocusEventArgs(FocusEnterEvent, element, fromRegion));
        }

        #endregion

        #region FocusLeaveEvent

        public static void AddFocusLeaveHandler(DependencyObject o, RoutedEventHandler handler)
        {
            ThrowIfWrongThread(o);
            ((UIElement)o).AddHandler(FocusLeaveEvent, handler);
        }

        public static void RemoveFocusLeaveHandler(DependencyObject o, RoutedEventHandler handler)
        {
            ThrowIfWrongThread(o);
            ((UIElement)o).RemoveHandler(FocusLeaveEvent, handler);
        }

        /// <summary>
        /// Counterpart of RaiseFocusEnter, where toRegion is the region that focus moves to.
        /// </summary>
        internal static void RaiseFocusLeave(UIElement element, IFeedbackApplicable toRegion)
        {
            ThrowIfWrongThread(element);
            element.RaiseEvent(new RoutedRegionFocusEventArgs(FocusLeaveEvent, element, toRegion));
        }

        #endregion

        #region ActivateEvent

        public static void AddActivateHandler(DependencyObject o, EventHandler<RoutedActivateEventArgs> handler)
        {
            ThrowIfWrongThread(o);
            ((UIElement)o).AddHandler(ActivateEvent, handler);
        }

        public static void RemoveActivateHandler(DependencyObject o, EventHandler<RoutedActivateEventArgs> handler)
        {
            ThrowIfWrongThread(o);
            ((UIElement)o).RemoveHandler(ActivateEvent, handler);
        }

        /// <summary>
        /// The source value is copied into RoutedActivateEventArgs so handlers can tell how the
        /// activation was triggered.
        /// </summary>
        internal static void RaiseActivate(UIElement element, ActivationSource source)
        {
            ThrowIfWrongThread(element);
            element.RaiseEvent(new RoutedActivateEventArgs(ActivateEvent, element, source));
        }

        #endregion

        #region IsInteractionRegion

        /// <summary>
        /// Writing through the shim still runs OnIsInteractionRegionChanged whenever the stored
        /// value changes.
        /// </summary>
        public static void SetIsInteractionRegion(DependencyObject element, bool? value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(IsInteractionRegionProperty, element, value);
        }

        [DisplayName("IsInteractionRegion")]
        [Category(_propertyCategoryName)]
        [Description("Specifies whether or not an object should be identified as an interaction region. Default value is null. A value of true defines the object as an interaction region, a value of false specifically defines that there will be no interaction inside the object, regardless of any parent defined as an interaction regions.")]
        public static bool? GetIsInteractionRegion(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (bool?)element.GetValue(IsInteractionRegionProperty);
        }

        /// <summary>
        /// Acts only on transitions into or out of true. For example, null to true or false to true
        /// adds the visual, true to false or true to null removes it, and false to null does
        /// nothing, because neither value is true.
        /// </summary>
        private static void OnIsInteractionRegionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // In the designer the callback returns before acknowledging to the shim, so no region
            // is ever created at design time.
            if (DesignerProperties.GetIsInDesignMode(d))
            {
                return;
            }

            // The shim is told that the callback ran before any queue or Regions work is done.
            AcknowledgeCallback(IsInteractionRegionProperty);

            // This is a direct cast, so attaching the property to a DependencyObject that is not a
            // Visual throws here, unlike OnCommandChanged, which ignores such objects.
            Visual v = (Visual)d;
            bool? o = (bool?)e.OldValue;
            bool? n = (bool?)e.NewValue;

            if (n == true)
            {
                // Before Init, a visual not yet in the queue is only queued. After Init, the Find
                // check stops a visual that already has a region from being added a second time.
                if (!_initialized && !_regionsToAdd.Contains(v))
                {
                    _regionsToAdd.Add(v);
                }
                else if (Regions.Find(v) == null)
                {
                    Regions.AddVisual(v);
                }
            }
            else if (o == true)
            {
                // A visual turned off before Init is only dropped from the queue. After Init its
                // region is looked up and removed, and nothing happens if Find returns null.
                if (!_initialized)
                {
                    if (_regionsToAdd.Contains(v))
                    {
                        _regionsToAdd.Remove(v);
                    }
                }
                else
                {
                    IInteractionRegion wbir = Regions.Find(v);
                    if (wbir != null)
                    {
                        Regions.Remove(wbir);
                    }
                }
            }
        }

        #endregion

        #region IsEnabled

        /// <summary>
        /// IsEnabled inherits, so setting it on a container enables or disables every region below
        /// that does not set its own value.
        /// </summary>
        public static void SetIsEnabled(DependencyObject element, bool? value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(IsEnabledProperty, element, value);
        }

        [DisplayName("IsEnabled")]
        [Category(_propertyCategoryName)]
        [Description("Specifies whether or not an interaction region is currently enabled.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        public static bool? GetIsEnabled(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (bool?)element.GetValue(IsEnabledProperty);
        }

        #endregion

        #region IgnoreCommandBinding

        public static void SetIgnoreCommandBinding(DependencyObject element, bool? value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(IgnoreCommandBindingProperty, element, value);
        }

        [DisplayName("IgnoreCommandBindingProperty")]
        [Category(_propertyCategoryName)]
        [Description("Specifies whether or not command bindings will be ignored with respect to the enabled state of an interaction region.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        public static bool? GetIgnoreCommandBinding(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (bool?)element.GetValue(IgnoreCommandBindingProperty);
        }

        #endregion

        #region HasFocus

        /// <summary>
        /// This setter is public, but the property has no change callback, so writing it only
        /// updates the stored value and raises no focus event.
        /// </summary>
        public static void SetHasFocus(DependencyObject element, bool value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(HasFocusProperty, element, value);
        }

        [DisplayName("HasFocus")]
        [Category(_propertyCategoryName)]
        [Description("Specifies whether or not an interaction region currently has focus.")]
        public static bool GetHasFocus(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (bool)element.GetValue(HasFocusProperty);
        }

        #endregion

        #region IsActivating

        public static void SetIsActivating(DependencyObject element, bool value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(IsActivatingProperty, element, value);
        }

        [DisplayName("IsActivating")]
        [Category(_propertyCategoryName)]
        [Description("Specifies whether or not an interaction region currently is about to be activated. This property behaves like the IsPressed property of a button being clicked.")]
        public static bool GetIsActivating(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (bool)element.GetValue(IsActivatingProperty);
        }

        #endregion

        #region Command

        /// <summary>
        /// A change here reaches OnCommandChanged, which either queues the command or forwards the
        /// old and new value to the visual's region.
        /// </summary>
        public static void SetCommand(DependencyObject element, ICommand value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(CommandProperty, element, value);
        }

        [DisplayName("Command")]
        [Category(_propertyCategoryName)]
        [Description("Command to execute when activated.")]
        public static ICommand GetCommand(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (ICommand)element.GetValue(CommandProperty);
        }

        /// <summary>
        /// Non-Visual objects are ignored. After Init the change is forwarded only when Regions has
        /// a region for the visual's identifier, and otherwise it is not stored here.
        /// </summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AcknowledgeCallback(CommandProperty);

            Visual v = d as Visual;
            if (v == null) return;
            ICommand o = e.OldValue as ICommand;
            ICommand n = e.NewValue as ICommand;

            if (!_initialized)
            {
                // Clearing the command before Init removes any pending entry, so Init never
                // forwards a command that was later set to null.
                if (n == null)
                {
                    if (_commandsToAdd.ContainsKey(v))
                    {
                        _commandsToAdd.Remove(v);
                    }
                }
                else
                {
                    // The indexer overwrites earlier entries. If command A and then command B are
                    // set before Init, only B reaches the region, and its old value is null.
                    _commandsToAdd[v] = n;
                }
            }
            else
            {
                // The lookup builds a new identifier from the visual instead of calling Find with
                // the visual, as OnIsInteractionRegionChanged does.
                WindowBoundWpfInteractionRegion r = Regions.Find(new WindowBoundWpfInteractionRegionIdentifier(v)) as WindowBoundWpfInteractionRegion;
                if (r != null)
                {
                    r.OnCommandChanged(o, n);
                }
            }
        }

        #endregion

        #region CommandParameter

        public static void SetCommandParameter(DependencyObject element, object value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(CommandParameterProperty, element, value);
        }

        [DisplayName("CommandParameter")]
        [Category(_propertyCategoryName)]
        [Description("Command parameter.")]
        public static object GetCommandParameter(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return element.GetValue(CommandParameterProperty);
        }

        #endregion

        #region CommandTarget

        public static void SetCommandTarget(DependencyObject element, IInputElement value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(CommandTargetProperty, element, value);
        }

        [DisplayName("CommandTarget")]
        [Category(_propertyCategoryName)]
        [Description("Command target.")]
        public static IInputElement GetCommandTarget(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (IInputElement)element.GetValue(CommandTargetProperty);
        }

        #endregion

        #region DwellTime

        /// <summary>
        /// DwellTime inherits, so one value on a window or panel sets the dwell time for all
        /// regions inside it unless a region sets its own.
        /// </summary>
        public static void SetDwellTime(DependencyObject element, TimeSpan? value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(DwellTimeProperty, element, value);
        }

        [DisplayName("DwellTime")]
        [Category(_propertyCategoryName)]
        [Description("Specifies the dwell time to use for an interaction region. Property inherits.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        public static TimeSpan? GetDwellTime(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (TimeSpan?)element.GetValue(DwellTimeProperty);
        }

        #endregion

        #region CanActivate

        public static void SetCanActivate(DependencyObject element, bool? value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(CanActivateProperty, element, value);
        }

        [DisplayName("CanActivate")]
        [Category(_propertyCategoryName)]
        [Description("Specifies whether or not an interaction region can be activated or if it is just interested in events. Property inherits.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        public static bool? GetCanActivate(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (bool?)element.GetValue(CanActivateProperty);
        }

        #endregion

        #region HideFeedbackIndicator

        public static void SetHideFeedbackIndicator(DependencyObject element, bool? value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(HideFeedbackIndicatorProperty, element, value);
        }

        [DisplayName("HideFeedbackIndicator")]
        [Category(_propertyCategoryName)]
        [Description("Specifies whether or not the feedbackindicator should be shown.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        public static bool? GetHideFeedbackIndicator(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (bool?)element.GetValue(HideFeedbackIndicatorProperty);
        }

        #endregion

        #region AlwaysInteractive

        public static void SetAlwaysInteractive(DependencyObject element, bool? value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(AlwaysInteractiveProperty, element, value);
        }

        [DisplayName("AlwaysInteractive")]
        [Category(_propertyCategoryName)]
        [Description("Specifies whether the region is active even if interaction has been paused.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        public static bool? GetAlwaysInteractive(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (bool?)element.GetValue(AlwaysInteractiveProperty);
        }        

        #endregion

        #region Activation Method

        /// <summary>
        /// Returns null when neither the element nor an ancestor has set a method, because the
        /// property inherits with a null default.
        /// </summary>
        public static ActivationMethod? GetActivationMethod(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (ActivationMethod?)d.GetValue(ActivationMethodProperty);
        }


        /// <summary>
        /// The parameter name does not match the property, but the value is written to
        /// ActivationMethodProperty.
        /// </summary>
        public static void SetActivationMethod(DependencyObject d, ActivationMethod? isAlwaysInteractive)
        {
            ThrowIfWrongThread(d);
            d.SetValue(ActivationMethodProperty, isAlwaysInteractive);
        }

        #endregion

        #region IsModallyExclusive

        public static void SetIsModallyExclusive(DependencyObject element, bool? value)
        {
            ThrowIfWrongThread(element);
            SetPropertyValue(IsModallyExclusiveProperty, element, value);
        }

        [DisplayName("IsModallyExclusive")]
        [Category(_propertyCategoryName)]
        [Description("Specifies whether or not an interaction region is modally exclusive. Property inherits.")]
        [AttachedPropertyBrowsableForChildren(IncludeDescendants = true)]
        public static bool? GetIsModallyExclusive(DependencyObject element)
        {
            ThrowIfWrongThread(element);
            return (bool?)element.GetValue(IsModallyExclusiveProperty);
        }

        #endregion

        #region Internal



        /// <summary>
        /// Must be called once before regions become live. Calling it again without Close throws
        /// InvalidOperationException, and the queued state is left as it was.
        /// </summary>
        internal static void Init()
        {
            if (_initialized)
            {
                throw new InvalidOperationException("WindowBoundInteraction has already been initialized.");
            }

            // The flag is set before the replay, so property changes raised during registration
            // take the immediate path instead of adding to the collections being enumerated.
            _initialized = true;

            // Visuals are registered before any queued command is applied, so the Find calls in
            // the next loop can locate their regions.
            foreach (Visual v in _regionsToAdd)
            {
                Regions.AddVisual(v);
            }
            _regionsToAdd.Clear();

            foreach (var kv in _commandsToAdd)
            {
                // A queued command whose visual has no region after the first loop is skipped.
                WindowBoundWpfInteractionRegion wbir = Regions.Find(new WindowBoundWpfInteractionRegionIdentifier(kv.Key)) as WindowBoundWpfInteractionRegion;
                if (wbir != null)
                {
                    // The old value passed is null, because no region held a command while the
                    // change was queued.
                    wbir.OnCommandChanged(null, kv.Value);
                }
            }
            _commandsToAdd.Clear();
        }

        /// <summary>
        /// Regions and the two collections are left untouched. Only later changes are affected, and
        /// they are queued again until the next Init.
        /// </summary>
        internal static void Close()
        {
            if (_initialized)
            {
                _initialized = false;
            }
        }

        #endregion

        #region static helpers

        /// <summary>
        /// Helper method to handle setting DP values with the IDependencyPropertyShim.
        /// This is to avoid annoying code duplication as well as enabling a centralized
        /// place to remove the shim once threading issues has been resolved.
        /// 
        /// Assumes that the DP UI thread related access has been checked and the DP is
        /// not a read only property.
        /// </summary>
        /// <param name="property">Dependency property to set.</param>
        /// <param name="element">Depdendency object instance on which to set the property.</param>
        /// <param name="value">Value to set the property to.</param>
        private static void SetPropertyValue(DependencyProperty property, DependencyObject element, object value)
        {
            // Every public setter except SetActivationMethod calls this after its thread check.
            _propertyShim.SetValue(property, element, value);
        }

        /// <summary>
        /// Called from the two change callbacks so the shim sees each callback for the property it
        /// set.
        /// </summary>
        private static void AcknowledgeCallback(DependencyProperty property)
        {
            _propertyShim.AcknowledgeCallback(property);
        }

        /// <summary>
        /// Dispatcher.CheckAccess is true only on the thread that owns the instance's dispatcher. A
        /// null instance throws NullReferenceException here instead of the
        /// InvalidOperationException below.
        /// </summary>
        private static void ThrowIfWrongThread(DependencyObject instance)
        {
            if (!instance.Dispatcher.CheckAccess())
            {
                throw new InvalidOperationException("Method must be called on the main thread.");
            }
        } 

        #endregion        
    }
}
