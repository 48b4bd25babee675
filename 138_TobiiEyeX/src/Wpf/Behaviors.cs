/*
 * Lets XAML or code make a WPF FrameworkElement respond to eye-gaze input by setting attached
 * properties. Each change callback finds or creates the element's WpfInteractor through the static
 * AgentXaml, then adds, removes or reconfigures one behavior on it (activatable, gaze aware,
 * pannable) or switches one of its event effects. Settings that belong to a behavior, such as
 * GazeAwareMode or PanningProfile, are read again whenever that behavior is added, so they may be
 * set before or after the switch that turns it on. Command properties go through
 * BindAttachedCommand, which hooks a handler onto the behavior's event while the behavior is
 * present and executes the command through the interactor. Every callback returns at once in
 * design mode; outside it, AgentXaml must be assigned before any of these properties changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using Tobii.EyeX.Framework;

namespace Tobii.EyeX.Wpf
{
    /// <summary>
    /// Provides attached properties, commands and routed events that let any WPF element become gaze aware,
    /// activatable, pannable or an occluder, by adding behaviors to the interactor of the element.
    /// </summary>
    public static class Behaviors
    {
        /// <summary>
        /// Defaults to true. This is a narrower switch than IsAllEventEffectsEnabled: it reaches
        /// only EnableActivatableEventEffect and DisableActivatableEventEffect on the interactor.
        /// </summary>
        public static readonly DependencyProperty IsActivatableEventEffectEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsActivatableEventEffectEnabled",
                typeof(bool),
                typeof(Behaviors),
                new FrameworkElementPropertyMetadata(
                    true,
                    OnIsAvtivatableEventEffectEnabledChanged));

        /// <summary>
        /// Declared as an extension, so code can write
        /// element.SetIsActivatableEventEffectEnabled(false) on any FrameworkElement.
        /// </summary>
        public static void SetIsActivatableEventEffectEnabled(this FrameworkElement element, bool isEventEffectEnabled)
        {
            element.SetValue(IsActivatableEventEffectEnabledProperty, isEventEffectEnabled);
        }

        public static bool GetIsActivatableEventEffectEnabled(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsActivatableEventEffectEnabledProperty);
        }

        /// <summary>
        /// Maps the new value onto enabling or disabling the activatable event effect. Unlike the
        /// behavior switches, the disable branch also goes through GetOrCreateInteractor, so
        /// setting false on an element that has no interactor still creates one.
        /// </summary>
        private static void OnIsAvtivatableEventEffectEnabledChanged(FrameworkElement element, DependencyPropertyChangedEventArgs arg2)
        {
            // Skips all interactor work while the element is hosted in a designer, so no
            // interactor is created there; the same guard opens every change callback in this
            // class.
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            // Reads the property back instead of using arg2, so the branch follows the element's
            // current effective value.
            var isEnabled = GetIsActivatableEventEffectEnabled(element);
            var interactor = GetOrCreateInteractor(element);
            if (isEnabled)
            {
                interactor.EnableActivatableEventEffect();
            }
            else
            {
                interactor.DisableActivatableEventEffect();
            }
        }

        /// <summary>
        /// Defaults to false. True adds the activatable behavior to the interactor; false removes
        /// it.
        /// </summary>
        public static readonly DependencyProperty IsActivatableProperty =
            DependencyProperty.RegisterAttached("IsActivatable", typeof(bool), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(false, OnIsActivatableChanged));

        public static void SetIsActivatable(this FrameworkElement element, bool isActivatable)
        {
            element.SetValue(IsActivatableProperty, isActivatable);
        }

        public static bool GetIsActivatable(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsActivatableProperty);
        }

        private static void OnIsActivatableChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            var isActivatable = GetIsActivatable(element);
            if (isActivatable)
            {
                var interactor = GetOrCreateInteractor(element);
                // The configuration lambda copies the element's current IsTentativeFocusEnabled
                // into the behavior, so a tentative-focus value set while IsActivatable was still
                // false is applied now.
                interactor.WithActivatable(behavior =>
                {
                    behavior.TentativeFocusEnabled = GetIsTentativeFocusEnabled(element);
                });
            }
            else
            {
                // Uses FindInteractor rather than GetOrCreateInteractor: with no interactor there
                // is no behavior to remove, so none is created just to be emptied. The interactor
                // stays attached after the removal; only IsOccluder's false branch ever drops one.
                var interactor = AgentXaml.FindInteractor(element);
                if (interactor == null)
                {
                    return;
                }
                interactor.RemoveBehavior(BehaviorType.Activatable);
            }
        }

        /// <summary>
        /// Defaults to false and acts only through the activatable behavior. OnIsActivatableChanged
        /// reads it whenever that behavior is added.
        /// </summary>
        public static readonly DependencyProperty IsTentativeFocusEnabledProperty =
            DependencyProperty.RegisterAttached("IsTentativeFocusEnabled", typeof(bool), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(false, OnIsTentativeFocusEnabledChanged));

        public static void SetIsTentativeFocusEnabled(this FrameworkElement element, bool isActivatable)
        {
            element.SetValue(IsTentativeFocusEnabledProperty, isActivatable);
        }

        public static bool GetIsTentativeFocusEnabled(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsTentativeFocusEnabledProperty);
        }

        private static void OnIsTentativeFocusEnabledChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            // Applies the same assignment as the configuration lambda in OnIsActivatableChanged,
            // so the behavior ends up with this value whichever of the two properties changes
            // last.
            element.ModifyBehavior<ActivatableBehavior>(behavior =>
            {
                behavior.TentativeFocusEnabled = GetIsTentativeFocusEnabled(element);
            });
        }

        /// <summary>
        /// Holds the command run on each activation. The callback receives the new ICommand itself,
        /// and a null command unbinds.
        /// </summary>
        public static readonly DependencyProperty ActivatedCommandProperty =
            DependencyProperty.RegisterAttached("ActivatedCommand", typeof(ICommand), typeof(Behaviors),
            new AttachedCommandPropertyMetadata(OnActivatedCommandChanged));

        public static void SetActivatedCommand(this FrameworkElement element, ICommand command)
        {
            element.SetValue(ActivatedCommandProperty, command);
        }

        public static ICommand GetActivatedCommand(this FrameworkElement element)
        {
            return element.GetValue<ICommand>(ActivatedCommandProperty);
        }

        private static void OnActivatedCommandChanged(this FrameworkElement element, ICommand command)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            // TEventArgs is object and createCommandParam ignores it, so the command parameter is
            // an ActivatedArgs built from the interactor alone. "WPF.ActivatedCommand" names the
            // behavior observer and, paired with the element, keys the event handler.
            BindAttachedCommand<ActivatableBehavior, object>(element, command, "WPF.ActivatedCommand", "Activated",
                (interactor, args) => new ActivatedArgs(interactor));
        }

        /// <summary>
        /// A plain state flag with no change callback, so setting it does not touch the interactor.
        /// </summary>
        public static readonly DependencyProperty HasActivationFocusProperty =
            DependencyProperty.RegisterAttached("HasActivationFocus", typeof(bool), typeof(Behaviors),
            new FrameworkPropertyMetadata(false));

        public static void SetHasActivationFocus(this FrameworkElement element, bool hasActivationFocus)
        {
            element.SetValue(HasActivationFocusProperty, hasActivationFocus);
        }

        public static bool GetHasActivationFocus(this FrameworkElement element)
        {
            return element.GetValue<bool>(HasActivationFocusProperty);
        }

        /// <summary>
        /// Another plain flag with no change callback, just like HasActivationFocus.
        /// </summary>
        public static readonly DependencyProperty HasTentativeActivationFocusProperty =
            DependencyProperty.RegisterAttached("HasTentativeActivationFocus", typeof(bool), typeof(Behaviors),
            new FrameworkPropertyMetadata(false));

        public static void SetHasTentativeActivationFocus(this FrameworkElement element, bool hasTentativeActivationFocus)
        {
            element.SetValue(HasTentativeActivationFocusProperty, hasTentativeActivationFocus);
        }

        public static bool GetHasTentativeActivationFocus(this FrameworkElement element)
        {
            return element.GetValue<bool>(HasTentativeActivationFocusProperty);
        }

        /// <summary>
        /// The command runs whenever the activatable behavior raises its "ActivationFocusChanged"
        /// event.
        /// </summary>
        public static readonly DependencyProperty ActivationFocusChangedCommandProperty =
            DependencyProperty.RegisterAttached("ActivationFocusChangedCommand", typeof(ICommand), typeof(Behaviors),
            new AttachedCommandPropertyMetadata(OnActivationFocusChangedCommandChanged));

        public static void SetActivationFocusChangedCommand(this FrameworkElement element, ICommand activationFocusChangedCommand)
        {
            element.SetValue(ActivationFocusChangedCommandProperty, activationFocusChangedCommand);
        }

        public static ICommand GetActivationFocusChangedCommand(this FrameworkElement element)
        {
            return element.GetValue<ICommand>(ActivationFocusChangedCommandProperty);
        }

        private static void OnActivationFocusChangedCommandChanged(FrameworkElement element, ICommand command)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            // Passes the tentative flag, then the activation-focus flag, from the behavior's event
            // args into ActivationFocusChangedArgs, together with the interactor.
            BindAttachedCommand<ActivatableBehavior, ActivationFocusChangedEventArgs>(element, command,
                "WPF.ActivationFocusChangedCommand", "ActivationFocusChanged",
                (interactor, args) => new ActivationFocusChangedArgs(interactor, args.HasTentativeActivationFocus, args.HasActivationFocus));
        }

        /// <summary>
        /// Registered with bubbling routing, so when it is raised on an element it also reaches
        /// handlers attached to that element's ancestors.
        /// </summary>
        public static readonly RoutedEvent ActivatedEvent =
            EventManager.RegisterRoutedEvent("Activated", RoutingStrategy.Bubble, typeof(EventHandler<ActivationRoutedEventArgs>), typeof(Behaviors));

        /// <summary>
        /// Extension wrapper over UIElement.AddHandler, so callers can subscribe without naming the
        /// RoutedEvent field.
        /// </summary>
        public static void AddActivatedHandler(this UIElement element, EventHandler<ActivationRoutedEventArgs> handler) 
        {
            element.AddHandler(ActivatedEvent, handler);
        }

        public static void RemoveActivatedHandler(this UIElement element, EventHandler<ActivationRoutedEventArgs> handler) 
        {
            element.RemoveHandler(ActivatedEvent, handler);
        }

        /// <summary>
        /// Bubbles like ActivatedEvent; its handlers receive ActivationFocusChangedRoutedEventArgs.
        /// </summary>
        public static readonly RoutedEvent ActivationFocusChangedEvent =
            EventManager.RegisterRoutedEvent("ActivationFocusChanged", RoutingStrategy.Bubble, typeof(EventHandler<ActivationFocusChangedRoutedEventArgs>), typeof(Behaviors));

        public static void AddActivationFocusChangedHandler(this UIElement element, EventHandler<ActivationFocusChangedRoutedEventArgs> handler) 
        {
            element.AddHandler(ActivationFocusChangedEvent, handler);
        }

        public static void RemoveActivationFocusChangedHandler(this UIElement element, EventHandler<ActivationFocusChangedRoutedEventArgs> handler) 
        {
            element.RemoveHandler(ActivationFocusChangedEvent, handler);
        }

        /// <summary>
        /// Master switch for the interactor's event effects, defaulting to true. A change calls
        /// EnableEventEffects or DisableEventEffects.
        /// </summary>
        public static readonly DependencyProperty IsAllEventEffectsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsAllEventEffectsEnabled",
                typeof(bool),
                typeof(Behaviors),
                new FrameworkElementPropertyMetadata(
                    true,
                    OnIsEventEffectEnabledChanged));

        public static void SetIsAllEventEffectsEnabled(this FrameworkElement element, bool isEventEffectEnabled)
        {
            element.SetValue(IsAllEventEffectsEnabledProperty, isEventEffectEnabled);
        }

        public static bool GetIsAllEventEffectsEnabled(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsAllEventEffectsEnabledProperty);
        }

        private static void OnIsEventEffectEnabledChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }
            
            // Both branches below create an interactor if none exists, as in the activatable
            // effect switch.
            var isEnabled = GetIsAllEventEffectsEnabled(element);
            var interactor = GetOrCreateInteractor(element);
            if (isEnabled)
            {
                interactor.EnableEventEffects();
            }
            else 
            {
                interactor.DisableEventEffects();
            }
        }

        /// <summary>
        /// Defaults to false. True adds the gaze-aware behavior, configured from GazeAwareMode and
        /// GazeAwareDelayTime; false removes it.
        /// </summary>
        public static readonly DependencyProperty IsGazeAwareProperty =
            DependencyProperty.RegisterAttached("IsGazeAware", typeof(bool), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(false, OnIsGazeAwareChanged));

        public static void SetIsGazeAware(this FrameworkElement element, bool isGazeAware)
        {
            element.SetValue(IsGazeAwareProperty, isGazeAware);
        }

        public static bool GetIsGazeAware(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsGazeAwareProperty);
        }

        private static void OnIsGazeAwareChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            var isGazeAware = GetIsGazeAware(element);
            if (isGazeAware)
            {
                var interactor = GetOrCreateInteractor(element);
                // Both settings are read when the behavior is added, so their order relative to
                // IsGazeAware in XAML does not matter.
                interactor.WithGazeAware(behavior =>
                    {
                        behavior.Mode = GetGazeAwareMode(element);
                        // The delay property holds milliseconds. A value of 250.0 becomes
                        // TimeSpan.FromMilliseconds(250), a quarter second, and the default 0.0
                        // gives TimeSpan.Zero.
                        behavior.DelayTime = TimeSpan.FromMilliseconds(GetGazeAwareDelayTime(element));
                    });
            }
            else
            {
                // Removal needs an existing interactor, so the callback ends when FindInteractor
                // returns null.
                var interactor = AgentXaml.FindInteractor(element);
                if (interactor == null)
                {
                    return;
                }
                interactor.RemoveBehavior(BehaviorType.GazeAware);
            }

        }

        /// <summary>
        /// Defaults to GazeAwareMode.Normal. Later changes reach an existing GazeAwareBehavior
        /// through ModifyBehavior.
        /// </summary>
        public static readonly DependencyProperty GazeAwareModeProperty =
            DependencyProperty.RegisterAttached("GazeAwareMode", typeof(GazeAwareMode), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(GazeAwareMode.Normal, OnGazeAwareModeChanged));

        public static void SetGazeAwareMode(this FrameworkElement element, GazeAwareMode mode)
        {
            element.SetValue(GazeAwareModeProperty, mode);
        }

        public static GazeAwareMode GetGazeAwareMode(this FrameworkElement element)
        {
            return element.GetValue<GazeAwareMode>(GazeAwareModeProperty);
        }

        private static void OnGazeAwareModeChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            element.ModifyBehavior<GazeAwareBehavior>(behavior =>
            {
                behavior.Mode = GetGazeAwareMode(element);
            });
        }

        /// <summary>
        /// Stored as a double count of milliseconds with a default of 0.0, and converted to a
        /// TimeSpan each time it is applied.
        /// </summary>
        public static readonly DependencyProperty GazeAwareDelayTimeProperty =
            DependencyProperty.RegisterAttached("GazeAwareDelayTime", typeof(double), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(0.0, OnGazeAwareDelayTimeChanged));

        public static void SetGazeAwareDelayTime(this FrameworkElement element, double delaytime)
        {
            element.SetValue(GazeAwareDelayTimeProperty, delaytime);
        }

        public static double GetGazeAwareDelayTime(this FrameworkElement element)
        {
            return element.GetValue<double>(GazeAwareDelayTimeProperty);
        }

        private static void OnGazeAwareDelayTimeChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            // The value is converted again on each change, so 1500.0 gives a DelayTime of 1.5
            // seconds.
            element.ModifyBehavior<GazeAwareBehavior>(behavior =>
            {
                behavior.DelayTime = TimeSpan.FromMilliseconds(GetGazeAwareDelayTime(element));
            });
        }

        /// <summary>
        /// A plain flag with no change callback, like HasActivationFocus.
        /// </summary>
        public static readonly DependencyProperty HasGazeProperty =
            DependencyProperty.RegisterAttached("HasGaze", typeof(bool), typeof(Behaviors),
            new FrameworkPropertyMetadata(false));

        public static void SetHasGaze(this FrameworkElement element, bool hasGaze)
        {
            element.SetValue(HasGazeProperty, hasGaze);
        }

        public static bool GetHasGaze(this FrameworkElement element)
        {
            return element.GetValue<bool>(HasGazeProperty);
        }

        /// <summary>
        /// The command runs on the gaze-aware behavior's gaze-change event.
        /// </summary>
        public static readonly DependencyProperty HasGazeChangedCommandProperty =
            DependencyProperty.RegisterAttached("HasGazeChangedCommand", typeof(ICommand), typeof(Behaviors),
            new AttachedCommandPropertyMetadata(OnHasGazeChangedCommandChanged));

        public static void SetHasGazeChangedCommand(this FrameworkElement element, ICommand hasGazeChangedCommand)
        {
            element.SetValue(HasGazeChangedCommandProperty, hasGazeChangedCommand);
        }

        public static ICommand GetHasGazeChangedCommand(this FrameworkElement element)
        {
            return element.GetValue<ICommand>(HasGazeChangedCommandProperty);
        }

        private static void OnHasGazeChangedCommandChanged(FrameworkElement element, ICommand command)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            // Subscribes to the behavior event named "HazGazeChanged" and builds
            // HasGazeChangedArgs from that event's HasGaze value and the interactor.
            BindAttachedCommand<GazeAwareBehavior, HasGazeChangedEventArgs>(element, command,
                "WPF.HasGazeChangedCommand", "HazGazeChanged",
                (interactor, args) => new HasGazeChangedArgs(args.HasGaze, interactor));
        }

        /// <summary>
        /// Bubbling routed event whose handlers receive HasGazeChangedRoutedEventArgs.
        /// </summary>
        public static readonly RoutedEvent HasGazeChangedEvent =
            EventManager.RegisterRoutedEvent("HasGazeChanged", RoutingStrategy.Bubble, typeof(EventHandler<HasGazeChangedRoutedEventArgs>), typeof(Behaviors));

        public static void AddHasGazeChangedHandler(this UIElement element, EventHandler<HasGazeChangedRoutedEventArgs> handler) 
        {
            element.AddHandler(HasGazeChangedEvent, handler);
        }

        public static void RemoveHasGazeChangedHandler(this UIElement element, EventHandler<HasGazeChangedRoutedEventArgs> handler) 
        {
            element.RemoveHandler(HasGazeChangedEvent, handler);
        }

        /// <summary>
        /// An occluder adds no behavior. Setting it true only makes sure an interactor exists for
        /// the element.
        /// </summary>
        public static readonly DependencyProperty IsOccluderProperty =
            DependencyProperty.RegisterAttached("IsOccluder", typeof(bool), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(false, OnIsOccluderChanged));

        public static void SetIsOccluder(this FrameworkElement element, bool isOccluder)
        {
            element.SetValue(IsOccluderProperty, isOccluder);
        }

        public static bool GetIsOccluder(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsOccluderProperty);
        }

        private static void OnIsOccluderChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            if (GetIsOccluder(element))
            {
                GetOrCreateInteractor(element);
            }
            else
            {
                // Setting it false drops the interactor only when one exists and holds no
                // behaviors, so an element that is still gaze aware, activatable or pannable keeps
                // its interactor.
                var interactor = AgentXaml.FindInteractor(element);
                if (interactor == null)
                {
                    return;
                }

                // Any behavior left means another property still relies on this interactor, so it
                // is kept.
                if (interactor.Behaviors.Any())
                {
                    return;
                }

                // With no behaviors left, the element's interactor is cleared by passing null to
                // SetInteractor.
                element.SetInteractor(null);
            }
        }

        /// <summary>
        /// Defaults to true and switches only the pan event effect, through EnablePanEventEffect or
        /// DisablePanEventEffect.
        /// </summary>
        public static readonly DependencyProperty IsPanEventEffectEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsPanEventEffectEnabled",
                typeof(bool),
                typeof(Behaviors),
                new FrameworkElementPropertyMetadata(
                    true,
                    OnIsPanEventEffectEnabledChanged));

        public static void SetIsPanEventEffectEnabled(this FrameworkElement element, bool isEventEffectEnabled)
        {
            element.SetValue(IsPanEventEffectEnabledProperty, isEventEffectEnabled);
        }

        public static bool GetIsPanEventEffectEnabled(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsPanEventEffectEnabledProperty);
        }

        private static void OnIsPanEventEffectEnabledChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            var isEnabled = GetIsPanEventEffectEnabled(element);
            // As with the other effect switches, reaching this line creates an interactor even
            // when the effect is being disabled.
            var interactor = GetOrCreateInteractor(element);
            if (isEnabled)
            {
                interactor.EnablePanEventEffect();
            }
            else 
            {
                interactor.DisablePanEventEffect();
            }
        }

        /// <summary>
        /// Defaults to false. True adds the pannable behavior, configured from PanningProfile and
        /// PanDirectionsAvailable; false removes it.
        /// </summary>
        public static readonly DependencyProperty IsPannableProperty =
            DependencyProperty.RegisterAttached("IsPannable", typeof(bool), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(false, OnIsPannableChanged));

        public static void SetIsPannable(this FrameworkElement element, bool isPannable)
        {
            element.SetValue(IsPannableProperty, isPannable);
        }

        public static bool GetIsPannable(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsPannableProperty);
        }

        private static void OnIsPannableChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            var isPannable = GetIsPannable(element);
            if (isPannable)
            {
                var interactor = GetOrCreateInteractor(element);
                // Profile and directions are read when the behavior is added, so values set
                // earlier are applied to it.
                interactor.WithPannable(behavior =>
                {
                    behavior.Profile = GetPanningProfile(element);
                    behavior.AvailableDirections = GetPanDirections(element);
                });
            }
            else
            {
                // Removal needs an existing interactor, so nothing is created when FindInteractor
                // finds none.
                var interactor = AgentXaml.FindInteractor(element);
                if (interactor == null)
                {
                    return;
                }
                interactor.RemoveBehavior(BehaviorType.Pannable);
            }

        }

        /// <summary>
        /// Defaults to PanningProfile.Pan2d. Changes reach an existing PannableBehavior through
        /// ModifyBehavior.
        /// </summary>
        public static readonly DependencyProperty PanningProfileProperty =
            DependencyProperty.RegisterAttached("PanningProfile", typeof(PanningProfile), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(PanningProfile.Pan2d, OnPanningProfileChanged));

        public static void SetPanningProfile(this FrameworkElement element, PanningProfile profile)
        {
            element.SetValue(PanningProfileProperty, profile);
        }

        public static PanningProfile GetPanningProfile(this FrameworkElement element)
        {
            return element.GetValue<PanningProfile>(PanningProfileProperty);
        }

        private static void OnPanningProfileChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            element.ModifyBehavior<PannableBehavior>(behavior =>
            {
                behavior.Profile = GetPanningProfile(element);
            });
        }

        /// <summary>
        /// Registered under the name "PanDirectionsAvailable" with a default of PanDirection.All,
        /// and read and written through SetPanDirections and GetPanDirections.
        /// </summary>
        public static readonly DependencyProperty PanDirectionsAvailableProperty =
            DependencyProperty.RegisterAttached("PanDirectionsAvailable", typeof(PanDirection), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(PanDirection.All, OnPanDirectionsAvailableChanged));

        public static void SetPanDirections(this FrameworkElement element, PanDirection panDirections)
        {
            element.SetValue(PanDirectionsAvailableProperty, panDirections);
        }

        public static PanDirection GetPanDirections(this FrameworkElement element)
        {
            return element.GetValue<PanDirection>(PanDirectionsAvailableProperty);
        }

        private static void OnPanDirectionsAvailableChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            element.ModifyBehavior<PannableBehavior>(behavior =>
            {
                behavior.AvailableDirections = GetPanDirections(element);
            });
        }

        /// <summary>
        /// The command runs on the pannable behavior's "Pan" event.
        /// </summary>
        public static readonly DependencyProperty PanningPanCommandProperty =
            DependencyProperty.RegisterAttached("PanningPanCommand", typeof(ICommand), typeof(Behaviors),
            new AttachedCommandPropertyMetadata(OnPanningPanCommandChanged));

        public static void SetPanningPanCommand(this FrameworkElement element, ICommand panningChangedCommand)
        {
            element.SetValue(PanningPanCommandProperty, panningChangedCommand);
        }

        public static ICommand GetPanningPanCommand(this FrameworkElement element)
        {
            return element.GetValue<ICommand>(PanningPanCommandProperty);
        }

        private static void OnPanningPanCommandChanged(FrameworkElement element, ICommand command)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            // Copies each pan event's VelocityX and VelocityY into a PanArgs, together with the
            // interactor.
            BindAttachedCommand<PannableBehavior, PanEventArgs>(element, command, "WPF.PanningPanCommand", "Pan",
                (interactor, args) => new PanArgs(args.VelocityX, args.VelocityY, interactor));
        }

        /// <summary>
        /// The command runs on the pannable behavior's "Step" event, and its binding is keyed under
        /// "WPF.StepChangedCommand".
        /// </summary>
        public static readonly DependencyProperty PanningStepCommandProperty =
            DependencyProperty.RegisterAttached("PanningStepCommand", typeof(ICommand), typeof(Behaviors),
            new AttachedCommandPropertyMetadata(OnPanningStepCommandChanged));

        /// <summary>
        /// Declared without this, so unlike the other accessors it is called as
        /// Behaviors.SetPanningStepCommand(element, command) and not as an extension.
        /// </summary>
        public static void SetPanningStepCommand(FrameworkElement element, ICommand stepChangedCommand)
        {
            element.SetValue(PanningStepCommandProperty, stepChangedCommand);
        }

        public static ICommand GetPanningStepCommand(FrameworkElement element)
        {
            return element.GetValue<ICommand>(PanningStepCommandProperty);
        }

        private static void OnPanningStepCommandChanged(FrameworkElement element, ICommand command)
        {
            if (DesignerProperties.GetIsInDesignMode(element))
            {
                return;
            }

            // Copies the step event's X, Y and Duration into a StepArgs, together with the
            // interactor.
            BindAttachedCommand<PannableBehavior, StepEventArgs>(element, command, "WPF.StepChangedCommand", "Step",
                (interactor, args) => new StepArgs(args.X,args.Y, args.Duration, interactor));
        }

        /// <summary>
        /// Bubbling routed event whose handlers receive PanRoutedEventArgs.
        /// </summary>
        public static readonly RoutedEvent PanningPanEvent =
            EventManager.RegisterRoutedEvent("PanningPan", RoutingStrategy.Bubble, typeof(EventHandler<PanRoutedEventArgs>), typeof(Behaviors));

        public static void AddPanningPanHandler(this UIElement element, EventHandler<PanRoutedEventArgs> handler) 
        {
            element.AddHandler(PanningPanEvent, handler);
        }

        public static void RemovePanningPanHandler(this UIElement element, EventHandler<PanRoutedEventArgs> handler) 
        {
            element.RemoveHandler(PanningPanEvent, handler);
        }

        /// <summary>
        /// Bubbling routed event whose handlers receive StepRoutedEventArgs.
        /// </summary>
        public static readonly RoutedEvent PanningStepEvent =
            EventManager.RegisterRoutedEvent("PanningStep", RoutingStrategy.Bubble, typeof(EventHandler<StepRoutedEventArgs>), typeof(Behaviors));

        public static void AddPanningStepHandler(this UIElement element, EventHandler<StepRoutedEventArgs> handler) 
        {
            element.AddHandler(PanningStepEvent, handler);
        }

        public static void RemovePanningStepHandler(this UIElement element, EventHandler<StepRoutedEventArgs> handler) 
        {
            element.RemoveHandler(PanningStepEvent, handler);
        }

        /// <summary>
        /// Service used to find and add interactors. Every callback that runs outside design mode
        /// dereferences it, so it must be assigned before any of these properties changes on a live
        /// element.
        /// </summary>
        internal static IWpfInteractorAgentXaml AgentXaml { get; set; }
        internal static IWpfInteractorAgent Agent { get; set; }

        /// <summary>
        /// Returns the element's existing interactor or, when FindInteractor yields null, a new one
        /// from AddInteractorFor. Callbacks that only remove behaviors call FindInteractor
        /// directly, so they never create one.
        /// </summary>
        private static WpfInteractor GetOrCreateInteractor(FrameworkElement element)
        {
            return AgentXaml.FindInteractor(element) ?? AgentXaml.AddInteractorFor(element);
        }

        /// <summary>
        /// Connects or disconnects an ICommand and one named event of the TBehavior behavior on the
        /// element's interactor. For a non-null command, it registers an observer under commandName
        /// that hooks a handler while the behavior is present and unhooks it otherwise. The command
        /// therefore follows its behavior's switch however the two properties are ordered. For a
        /// null command, it drops the observer and unhooks from any current behavior.
        /// </summary>
        private static void BindAttachedCommand<TBehavior, TEventArgs>(
            FrameworkElement element,
            ICommand command,
            string commandName,
            string behaviorEventName,
            Func<WpfInteractor, TEventArgs, object> createCommandParam)
            where TBehavior : EventHandlingBase, IBehavior, new()
        {
            // The interactor is created even when only a command is bound, so the observer can be
            // registered before the behavior itself is added.
            var interactor = GetOrCreateInteractor(element);
            // Tuple equality compares the element and the name component by component. The key
            // built on a later call for the same pair, such as (button, "WPF.PanningPanCommand"),
            // therefore matches the one used when the handler was added, and RemoveEventHandler
            // can find it.
            var key = Tuple.Create(element, commandName);

            if (command != null)
            {
                interactor.AddBehaviorObserver<TBehavior>(
                    commandName,
                    (behavior, isPresent) =>
                    {
                        // When the observer reports the behavior as present, a handler is hooked
                        // under key; otherwise the handler stored under that same key is unhooked.
                        if (isPresent)
                        {
                            behavior.AddEventHandler<TEventArgs>(behaviorEventName, key, args =>
                            {
                                // The parameter is built for each event from the interactor and
                                // that event's args. For example, a pan event's velocities become
                                // a PanArgs.
                                var commandParam = createCommandParam(interactor, args);

                                // Execute is handed to InvokeOnElementAsync instead of being
                                // called inline, and it uses the command captured when this
                                // binding was made.
                                interactor
                                    .InvokeOnElementAsync(() => command.Execute(commandParam));
                            });
                        }
                        else
                        {
                            behavior.RemoveEventHandler(behaviorEventName, key);
                        }
                    });
            }
            else
            {
                // Drops the observer by the same commandName it was registered under.
                interactor.RemoveBehaviorObserver(commandName);

                // A handler hooked on a behavior present now is unhooked directly by key. A null
                // from GetBehavior means there is no such behavior and nothing to unhook.
                var behavior = interactor.GetBehavior<TBehavior>();
                if (behavior != null)
                {
                    behavior.RemoveEventHandler(behaviorEventName, key);
                }
            }
        }
    }
}
