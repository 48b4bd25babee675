/*
 * Registers WPF attached properties and routed events that let a UIElement act as a screen-bound
 * interaction region. Changing Region from null to a rect adds a ScreenBoundWpfInteractionRegion
 * for the element to Regions, and clearing it to null removes that region again. Before Init runs,
 * those elements wait in a pending list that Init flushes, and Close only resets the flag. The
 * other properties hold per-element settings that the region object reads and writes through these
 * accessors, and the Raise methods let the region fire bubbling events on its owner element. Every
 * accessor requires the caller to be on the element's dispatcher thread.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

#endregion

namespace Tobii.QuavaRia.Client.Interaction.Wpf
{
    /// <summary>
    ///     Enables specification of WPF elements that enable interaction with TecClient.InputInteractor
    /// </summary>
    public static class ScreenBoundInteraction
    {
        /// <summary>
        /// Contains a list of all WPF elements that has ScreenBoundInteraction.RegionProperty set. Before TecClient.InputInteractor manager
        /// has been intialized these elements will be cached in this list. Upon calling TecClient.InputInteractor.EnableInteractor they will 
        /// be added. This is because it is expected that XAML files are initialized before the EyeXManager is initialized.
        /// </summary>
        private static readonly List<UIElement> _regionsToAdd = new List<UIElement>();
        /// <summary>
        /// Decides where OnRegionChanged sends an element: false means it is queued in
        /// _regionsToAdd, true means it goes straight to Regions. Init sets it and Close clears it.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// The only property with a change callback, so it alone controls registration. The other
        /// settings need no callback because the region object reads them on demand through the
        /// getters below.
        /// </summary>
        public static readonly DependencyProperty RegionProperty =
            DependencyProperty.RegisterAttached("Region", typeof (Rect?), typeof (ScreenBoundInteraction),
                new PropertyMetadata(null, OnRegionChanged));

        public static readonly DependencyProperty DwellTimeProperty =
            DependencyProperty.RegisterAttached("DwellTime", typeof (TimeSpan?), typeof (ScreenBoundInteraction),
                new PropertyMetadata(null, null));

        /// <summary>
        /// The nullable settings default to null, so an element that never sets them reports
        /// "unset" rather than false.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof (bool?), typeof (ScreenBoundInteraction),
                new PropertyMetadata(null, null));

        public static readonly DependencyProperty IsAlwaysInteractiveProperty =
            DependencyProperty.RegisterAttached("IsAlwaysInteractive", typeof (bool?), typeof (ScreenBoundInteraction),
                new PropertyMetadata(null, null));

        public static readonly DependencyProperty ActivationMethodProperty =
            DependencyProperty.RegisterAttached("ActivationMethod", typeof (ActivationMethod?),
                typeof (ScreenBoundInteraction), new UIPropertyMetadata(null, null));

        public static readonly DependencyProperty CanActivateProperty =
            DependencyProperty.RegisterAttached("CanActivate", typeof (bool?), typeof (ScreenBoundInteraction),
                new PropertyMetadata(null, null));

        public static readonly DependencyProperty HideFeedbackIndicatorProperty =
            DependencyProperty.RegisterAttached("HideFeedbackIndicator", typeof (bool?), typeof (ScreenBoundInteraction),
                new PropertyMetadata(null, null));

        /// <summary>
        /// HasFocus and IsActivating are plain bools defaulting to false, because the region object
        /// writes them as focus and activation state changes.
        /// </summary>
        public static readonly DependencyProperty HasFocusProperty =
            DependencyProperty.RegisterAttached("HasFocus", typeof (bool), typeof (ScreenBoundInteraction),
                new PropertyMetadata(false, null));

        public static readonly DependencyProperty IsActivatingProperty =
            DependencyProperty.RegisterAttached("IsActivating", typeof (bool), typeof (ScreenBoundInteraction),
                new PropertyMetadata(false, null));

        /// <summary>
        /// Although typed bool?, this property defaults to false rather than null, so
        /// GetIsModallyExclusive returns false for an element that never set it.
        /// </summary>
        public static readonly DependencyProperty IsModallyExclusiveProperty =
            DependencyProperty.RegisterAttached("IsModallyExclusive", typeof (bool?), typeof (ScreenBoundInteraction),
                new PropertyMetadata(false, null));

        /// <summary>
        /// Registered with RoutedEventHandler, but RaiseFocusEnter passes
        /// RoutedRegionFocusEventArgs, so handlers cast the args to reach FeedbackApplicable and
        /// HasFocus. With bubble routing, the event starts at the owner element and then reaches
        /// its ancestors.
        /// </summary>
        public static readonly RoutedEvent FocusEnterEvent =
            EventManager.RegisterRoutedEvent("FocusEnter", RoutingStrategy.Bubble, typeof (RoutedEventHandler),
                typeof (ScreenBoundInteraction));

        public static readonly RoutedEvent FocusLeaveEvent =
            EventManager.RegisterRoutedEvent("FocusLeave", RoutingStrategy.Bubble, typeof (RoutedEventHandler),
                typeof (ScreenBoundInteraction));

        /// <summary>
        /// Unlike the focus events, the handler type here already carries RoutedActivateEventArgs,
        /// so handlers receive the ActivationSource without a cast.
        /// </summary>
        public static readonly RoutedEvent ActivateEvent =
            EventManager.RegisterRoutedEvent("Activate", RoutingStrategy.Bubble, typeof (EventHandler<RoutedActivateEventArgs>),
                typeof (ScreenBoundInteraction));

        /// <summary>
        /// Each getter and setter checks the thread before touching the property.
        /// </summary>
        public static Rect? GetRegion(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (Rect?) d.GetValue(RegionProperty);
        }

        public static void SetRegion(DependencyObject d, Rect? rect)
        {
            ThrowIfWrongThread(d);
            d.SetValue(RegionProperty, rect);
        }

        public static TimeSpan? GetDwellTime(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (TimeSpan?) d.GetValue(DwellTimeProperty);
        }

        public static void SetDwellTime(DependencyObject d, TimeSpan? dwellTime)
        {
            ThrowIfWrongThread(d);
            d.SetValue(DwellTimeProperty, dwellTime);
        }

        public static bool? GetIsEnabled(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (bool?) d.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject d, bool? isEnabled)
        {
            ThrowIfWrongThread(d);
            d.SetValue(IsEnabledProperty, isEnabled);
        }

        public static bool? GetIsAlwaysInteractive(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (bool?) d.GetValue(IsAlwaysInteractiveProperty);
        }

        public static void SetIsAlwaysInteractive(DependencyObject d, bool? isAlwaysInteractive)
        {
            ThrowIfWrongThread(d);
            d.SetValue(IsAlwaysInteractiveProperty, isAlwaysInteractive);
        }

        public static ActivationMethod? GetActivationMethod(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (ActivationMethod?) d.GetValue(ActivationMethodProperty);
        }

        public static void SetActivationMethod(DependencyObject d, ActivationMethod? isAlwaysInteractive)
        {
            ThrowIfWrongThread(d);
            d.SetValue(ActivationMethodProperty, isAlwaysInteractive);
        }

        public static bool? GetCanActivate(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (bool?) d.GetValue(CanActivateProperty);
        }

        public static void SetCanActivate(DependencyObject d, bool? canActivate)
        {
            ThrowIfWrongThread(d);
            d.SetValue(CanActivateProperty, canActivate);
        }

        public static bool? GetHideFeedbackIndicator(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (bool?) d.GetValue(HideFeedbackIndicatorProperty);
        }

        public static void SetHideFeedbackIndicator(DependencyObject d, bool? hideFeedbackIndicator)
        {
            ThrowIfWrongThread(d);
            d.SetValue(HideFeedbackIndicatorProperty, hideFeedbackIndicator);
        }

        public static bool GetHasFocus(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (bool) d.GetValue(HasFocusProperty);
        }

        public static void SetHasFocus(DependencyObject d, bool hasFocus)
        {
            ThrowIfWrongThread(d);
            d.SetValue(HasFocusProperty, hasFocus);
        }

        public static bool GetIsActivating(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (bool) d.GetValue(IsActivatingProperty);
        }

        public static void SetIsActivating(DependencyObject d, bool isActivating)
        {
            ThrowIfWrongThread(d);
            d.SetValue(IsActivatingProperty, isActivating);
        }

        public static bool? GetIsModallyExclusive(DependencyObject d)
        {
            ThrowIfWrongThread(d);
            return (bool?) d.GetValue(IsModallyExclusiveProperty);
        }

        public static void SetIsModallyExclusive(DependencyObject d, bool? isModallyExclusive)
        {
            ThrowIfWrongThread(d);
            d.SetValue(IsModallyExclusiveProperty, isModallyExclusive);
        }

        // Routed event
        public static void AddFocusEnterHandler(DependencyObject d, RoutedEventHandler handler)
        {
            // Handlers can only be attached to a UIElement. For any other DependencyObject this
            // method and its siblings do nothing, whereas OnRegionChanged throws for such owners.
            ThrowIfWrongThread(d);
            UIElement uiElement = d as UIElement;
            if (uiElement != null)
            {
                uiElement.AddHandler(FocusEnterEvent, handler);
            }
        }

        public static void RemoveFocusEnterHandler(DependencyObject d, RoutedEventHandler handler)
        {
            ThrowIfWrongThread(d);
            UIElement uiElement = d as UIElement;
            if (uiElement != null)
            {
                uiElement.RemoveHandler(FocusEnterEvent, handler);
            }
        }

        // Routed event
        public static void AddFocusLeaveHandler(DependencyObject d, RoutedEventHandler handler)
        {
            ThrowIfWrongThread(d);
            UIElement uiElement = d as UIElement;
            if (uiElement != null)
            {
                uiElement.AddHandler(FocusLeaveEvent, handler);
            }
        }

        public static void RemoveFocusLeaveHandler(DependencyObject d, RoutedEventHandler handler)
        {
            ThrowIfWrongThread(d);
            UIElement uiElement = d as UIElement;
            if (uiElement != null)
            {
                uiElement.RemoveHandler(FocusLeaveEvent, handler);
            }
        }

        // Routed event
        public static void AddActivateHandler(DependencyObject d, EventHandler<RoutedActivateEventArgs> handler)
        {
            ThrowIfWrongThread(d);
            UIElement uiElement = d as UIElement;
            if (uiElement != null)
            {
                uiElement.AddHandler(ActivateEvent, handler);
            }
        }

        public static void RemoveActivateHandler(DependencyObject d, EventHandler<RoutedActivateEventArgs> handler)
        {
            ThrowIfWrongThread(d);
            UIElement uiElement = d as UIElement;
            if (uiElement != null)
            {
                uiElement.RemoveHandler(ActivateEvent, handler);
            }
        }

        /// <summary>
        /// Runs only when WPF sees the Region value change. Setting the same value again does not
        /// call it, so repeated sets cannot add duplicates.
        /// </summary>
        private static void OnRegionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uiElement = d as UIElement;
            if (uiElement == null)
            {
                // The exception is thrown after WPF has already stored the new value, so the
                // property stays set but no region is registered.
                throw new ArgumentException("Owner of ScreenBoundInteraction region must be of type UIElement.", "d");
            }

            // Only the null-to-rect transition registers a region. Moving a region, for example
            // from (0,0,100,50) to (10,10,100,50), skips both branches, because BoundingGeometry
            // reads the current rect through GetRegion each time it is asked.
            if (e.NewValue != null && e.OldValue == null)
            {
                if (_initialized)
                {
                    Regions.Add(new ScreenBoundWpfInteractionRegion(uiElement));
                }
                else
                {
                    // The Contains check keeps the pending list free of duplicates for an element
                    // whose Region is cleared and set again before Init.
                    if (!_regionsToAdd.Contains(uiElement))
                    {
                        _regionsToAdd.Add(uiElement);
                    }
                }
            }

            // Covers any change to null. Since null-to-null never raises the callback, the old
            // value here was always a rect.
            if (e.NewValue == null)
            {
                if (_initialized)
                {
                    // A new identifier is built rather than reusing the stored one. This works
                    // because ScreenBoundWpfInteractionRegionIdentifier.Equals treats two
                    // identifiers with the same owner element as equal.
                    Regions.Remove(new ScreenBoundWpfInteractionRegionIdentifier(uiElement));
                }
                else
                {
                    // Before Init, clearing Region simply drops the element from the queue, so it
                    // is never registered.
                    if (_regionsToAdd.Contains(uiElement))
                    {
                        _regionsToAdd.Remove(uiElement);
                    }
                }
            }
        }

        /// <summary>
        ///     Raised by a ScreenBoundWpfInteractionRegion when it gains focus.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="fromRegion"></param>
        internal static void RaiseFocusEnter(UIElement owner, IFeedbackApplicable fromRegion)
        {
            ThrowIfWrongThread(owner);
            // The owner is passed as the event source, and fromRegion is exposed to handlers as
            // FeedbackApplicable.
            owner.RaiseEvent(new RoutedRegionFocusEventArgs(FocusEnterEvent, owner, fromRegion));
        }

        /// <summary>
        ///     Raised by a ScreenBoundWpfInteractionRegion when it loses focus.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="fromRegion"></param>
        internal static void RaiseFocusLeave(UIElement owner, IFeedbackApplicable fromRegion)
        {
            ThrowIfWrongThread(owner);
            owner.RaiseEvent(new RoutedRegionFocusEventArgs(FocusLeaveEvent, owner, fromRegion));
        }

        /// <summary>
        ///     Raised by a ScreenBoundWpfInteractionRegion when it is activates through an activate event.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="source">ActivationSource that caused the activation</param>
        internal static void RaiseActivate(UIElement owner, ActivationSource source)
        {
            ThrowIfWrongThread(owner);
            owner.RaiseEvent(new RoutedActivateEventArgs(ActivateEvent, owner, source));
        }

        /// <summary>
        /// May be called only once per Close; a second call without Close throws. Each queued
        /// element becomes a ScreenBoundWpfInteractionRegion in Regions, and the queue is then
        /// emptied, so a later Init does not add those elements again.
        /// </summary>
        internal static void Init()
        {
            if (_initialized)
            {
                throw new InvalidOperationException("ScreenBoundInteraction has already been initialized.");
            }

            // Set before the queue is flushed, so any Region change during the loop goes directly
            // to Regions instead of the list being iterated.
            _initialized = true;

            foreach (var elem in _regionsToAdd)
            {
                Regions.Add(new ScreenBoundWpfInteractionRegion(elem));
            }
            _regionsToAdd.Clear();
        }

        /// <summary>
        /// Only clears the flag. Regions already added stay in Regions, and elements whose Region
        /// changes from now on are queued until Init is called again.
        /// </summary>
        internal static void Close()
        {
            if (_initialized)
            {
                _initialized = false;
            }
        }

        /// <summary>
        /// CheckAccess is true only on the thread that owns the object's Dispatcher. Any other
        /// thread gets an InvalidOperationException, so callers on worker threads must marshal
        /// through that dispatcher first, as ScreenBoundWpfInteractionRegion.Invoke does.
        /// </summary>
        private static void ThrowIfWrongThread(DependencyObject instance)
        {
            if(!instance.Dispatcher.CheckAccess())
            {
                throw new InvalidOperationException("Method must be called on the main thread.");
            }
        }
    }
}
