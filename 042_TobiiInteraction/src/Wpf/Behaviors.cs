/*
 * Exposes eye-tracking interaction to WPF as attached properties and routed events on
 * FrameworkElement. Each element is backed by an interactor that AgentXaml finds or creates for
 * it. Boolean switches such as IsActivatable, IsGazeAware and IsPannable add or remove a behavior
 * on that interactor. Companion properties push settings (tentative focus, gaze mode and delay,
 * panning profile and directions) into that behavior, and command properties go through
 * BindAttachedCommand, which wires the command to a named behavior event whenever the behavior is
 * present. Every change callback first returns early in design mode, and the rest rely on
 * AgentXaml having been assigned.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Tobii.Interaction.Framework;
using System.ComponentModel;
using System.Linq;

namespace Tobii.Interaction.Wpf
{
    public static class Behaviors
    {
        /// <summary>
        /// Source of the per-element interactors. The callbacks dereference it through
        /// FindInteractor and GetOrCreateInteractor with no null check, so it must be set before
        /// any of these properties change at run time.
        /// </summary>
        internal static IWpfInteractorAgentXaml AgentXaml { get; set; }
        internal static IWpfInteractorAgent Agent { get; set; }

        /// <summary>
        /// Defaults to true, so activatable event effects count as on until an element sets false.
        /// The callback maps each change onto the interactor's Enable or Disable call.
        /// </summary>
        public static readonly DependencyProperty IsActivatableEventEffectEnabledProperty = DependencyProperty.RegisterAttached(
           "IsActivatableEventEffectEnabled", typeof(bool), typeof(Behaviors),
           new FrameworkElementPropertyMetadata(true, OnIsAvtivatableEventEffectEnabledChanged));

        public static void SetIsActivatableEventEffectEnabled(this FrameworkElement element, bool isEventEffectEnabled)
        {
            element.SetValue(IsActivatableEventEffectEnabledProperty, isEventEffectEnabled);
        }

        public static bool GetIsActivatableEventEffectEnabled(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsActivatableEventEffectEnabledProperty);
        }

        /// <summary>
        /// Reads the property back instead of using the event args, so the branch follows the
        /// element's current value. GetOrCreateInteractor runs in both branches, so setting false
        /// on a plain element still attaches an interactor to it.
        /// </summary>
        private static void OnIsAvtivatableEventEffectEnabledChanged(FrameworkElement element, DependencyPropertyChangedEventArgs arg2)
        {
            // The design-mode guard means the designer never creates interactors or calls into
            // AgentXaml.
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            var isActivatableEnabled = element.GetIsActivatableEventEffectEnabled();
            var interactor = element.GetOrCreateInteractor();

            if (isActivatableEnabled)
            {
                interactor.EnableActivatableEventEffect();
            }
            else
            {
                interactor.DisableActivatableEventEffect();
            }
        }

        /// <summary>
        /// Master switch for the activatable behavior; defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsActivatableProperty = DependencyProperty.RegisterAttached(
            "IsActivatable", typeof(bool), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // Enabling reuses or creates the interactor and seeds the behavior with the element's
            // current IsTentativeFocusEnabled, so a value set before IsActivatable is carried into
            // the new behavior.
            if (element.GetIsActivatable())
                element.GetOrCreateInteractor().WithActivatable(behavior =>
                    {
                        behavior.TentativeFocusEnabled = element.GetIsTentativeFocusEnabled();
                    });
            else
            {
                // Disabling uses FindInteractor rather than GetOrCreateInteractor, so turning the
                // flag off on an element with no interactor creates nothing. Only the activatable
                // behavior is removed; the interactor stays attached for any other behaviors.
                var interactor = AgentXaml.FindInteractor(element);
                if (interactor == null) return;
                interactor.RemoveBehavior(BehaviorType.Activatable);
            }
        }

        /// <summary>
        /// Only affects an element that has an ActivatableBehavior. The value is read when
        /// IsActivatable turns on, and later changes are pushed in through ModifyBehavior.
        /// </summary>
        public static readonly DependencyProperty IsTentativeFocusEnabledProperty = DependencyProperty.RegisterAttached(
            "IsTentativeFocusEnabled", typeof(bool), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // Re-reads the attached value instead of trusting the event args, matching how
            // OnIsActivatableChanged seeds the same setting.
            element.ModifyBehavior<ActivatableBehavior>(behavior =>
            {
                behavior.TentativeFocusEnabled = element.GetIsTentativeFocusEnabled();
            });
        }

        /// <summary>
        /// Command run when the activatable behavior raises Activated. Execute receives an
        /// ActivatedArgs wrapping the interactor, and the behavior's own event args, typed as
        /// object, are dropped.
        /// </summary>
        public static readonly DependencyProperty ActivatedCommandProperty = DependencyProperty.RegisterAttached(
            "ActivatedCommand", typeof(ICommand), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // "WPF.ActivatedCommand" is both the observer name and half of the handler key. It
            // must stay distinct from the other command names used on the same element, because
            // BindAttachedCommand removes observers and handlers by that name.
            element.BindAttachedCommand<ActivatableBehavior, object>(command, "WPF.ActivatedCommand", "Activated", (interactor, args)
                => new ActivatedArgs(interactor));
        }

        /// <summary>
        /// Plain state flag with no change callback: setting it has no side effect here and never
        /// reaches the interactor.
        /// </summary>
        public static readonly DependencyProperty HasActivationFocusProperty = DependencyProperty.RegisterAttached(
            "HasActivationFocus", typeof(bool), typeof(Behaviors), new FrameworkPropertyMetadata(false));

        public static void SetHasActivationFocus(this FrameworkElement element, bool hasActivationFocus)
        {
            element.SetValue(HasActivationFocusProperty, hasActivationFocus);
        }

        public static bool GetHasActivationFocus(this FrameworkElement element)
        {
            return element.GetValue<bool>(HasActivationFocusProperty);
        }

        /// <summary>
        /// Same pattern as HasActivationFocus: a callback-free flag defaulting to false.
        /// </summary>
        public static readonly DependencyProperty HasTentativeActivationFocusProperty = DependencyProperty.RegisterAttached(
            "HasTentativeActivationFocus", typeof(bool), typeof(Behaviors), new FrameworkPropertyMetadata(false));

        public static void SetHasTentativeActivationFocus(this FrameworkElement element, bool hasTentativeActivationFocus)
        {
            element.SetValue(HasTentativeActivationFocusProperty, hasTentativeActivationFocus);
        }

        public static bool GetHasTentativeActivationFocus(this FrameworkElement element)
        {
            return element.GetValue<bool>(HasTentativeActivationFocusProperty);
        }

        /// <summary>
        /// Command bound to the activatable behavior's ActivationFocusChanged event.
        /// </summary>
        public static readonly DependencyProperty ActivationFocusChangedCommandProperty = DependencyProperty.RegisterAttached(
            "ActivationFocusChangedCommand", typeof(ICommand), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // The parameter copies both flags from the behavior's event args, tentative focus
            // first and full focus second, together with the interactor.
            element.BindAttachedCommand<ActivatableBehavior, ActivationFocusChangedEventArgs>(command, "WPF.ActivationFocusChangedCommand", "ActivationFocusChanged", 
                (interactor, args) => new ActivationFocusChangedArgs(interactor, args.HasTentativeActivationFocus, args.HasActivationFocus));
        }

        /// <summary>
        /// Bubble routing means a handler added on an ancestor also sees Activated raised on any
        /// descendant, unless an earlier handler marks it handled. The Add/Remove pair follows the
        /// WPF attached event naming pattern, so XAML can attach handlers by name.
        /// </summary>
        public static readonly RoutedEvent ActivatedEvent = EventManager.RegisterRoutedEvent(
            "Activated", RoutingStrategy.Bubble, typeof(EventHandler<ActivationRoutedEventArgs>), typeof(Behaviors));

        public static void AddActivatedHandler(this UIElement element, EventHandler<ActivationRoutedEventArgs> handler)
        {
            element.AddHandler(ActivatedEvent, handler);
        }

        public static void RemoveActivatedHandler(this UIElement element, EventHandler<ActivationRoutedEventArgs> handler)
        {
            element.RemoveHandler(ActivatedEvent, handler);
        }

        /// <summary>
        /// Bubbles like ActivatedEvent; handlers receive ActivationFocusChangedRoutedEventArgs.
        /// </summary>
        public static readonly RoutedEvent ActivationFocusChangedEvent = EventManager.RegisterRoutedEvent(
            "ActivationFocusChanged", RoutingStrategy.Bubble, typeof(EventHandler<ActivationFocusChangedRoutedEventArgs>), typeof(Behaviors));

        public static void AddActivationFocusChangedHandler(this UIElement element, EventHandler<ActivationFocusChangedRoutedEventArgs> handler)
        {
            element.AddHandler(ActivationFocusChangedEvent, handler);
        }

        public static void RemoveActivationFocusChangedHandler(this UIElement element, EventHandler<ActivationFocusChangedRoutedEventArgs> handler)
        {
            element.RemoveHandler(ActivationFocusChangedEvent, handler);
        }

        /// <summary>
        /// Calls from the various properties reuse whatever interactor FindInteractor returns and
        /// add one only when it returns null.
        /// </summary>
        private static WpfInteractor GetOrCreateInteractor(this FrameworkElement element)
        {
            return AgentXaml.FindInteractor(element) ?? AgentXaml.AddInteractorFor(element);
        }

        /// <summary>
        /// Binds or unbinds one command to one behavior event on the element's interactor.
        /// createCommandParam turns the interactor and the behavior's event args into the object
        /// passed to Execute. The TBehavior constraints let it look the behavior up by type and
        /// call AddEventHandler and RemoveEventHandler on it.
        /// </summary>
        private static void BindAttachedCommand<TBehavior, TEventArgs>(this FrameworkElement element, ICommand command, string commandName, string behaviorEventName, Func<WpfInteractor, TEventArgs, object> createCommandParam)
            where TBehavior : EventHandlingBase, IBehavior, new()
        {
            // Runs before the null check, so clearing a command on an element with no interactor
            // still creates one.
            var interactor = element.GetOrCreateInteractor();
            // Tuple equality compares both components, and FrameworkElement inherits reference
            // equality from DependencyObject. A key built on a later call for the same element and
            // command name therefore equals the one used when the handler was added, which is how
            // RemoveEventHandler finds it.
            var key = Tuple.Create(element, commandName);

            // A null command means unbind. Dropping the observer ends any future wiring, and the
            // handler is also taken off a behavior that is already attached.
            if (command == null)
            {
                // Removal is by name alone, so it works whether or not an observer was ever
                // registered under commandName.
                interactor.RemoveBehaviorObserver(commandName);
                var existing = InteractorExtensions.GetBehavior<TBehavior>(interactor);
                if (existing != null)
                {
                    existing.RemoveEventHandler(behaviorEventName, key);
                }
                return;
            }

            // The observer receives the behavior and whether it is present. On absence it removes
            // the handler by key; on presence it adds one under the same key. A command set before
            // its behavior exists is therefore wired when the behavior is reported present.
            interactor.AddBehaviorObserver<TBehavior>(commandName, (behavior, isPresent) =>
            {
                if (!isPresent)
                {
                    behavior.RemoveEventHandler(behaviorEventName, key);
                    return;
                }

                // The lambda captures this call's command, so setting a new command leads to a new
                // bind that replaces the handler under the same key.
                behavior.AddEventHandler<TEventArgs>(behaviorEventName, key, args =>
                {
                    var commandParam = createCommandParam(interactor, args);
                    // Execute goes through InvokeOnElementAsync rather than being called on the
                    // spot.
                    interactor.InvokeOnElementAsync(() => command.Execute(commandParam));
                });
            });
        }

        /// <summary>
        /// Defaults to true. This switch drives EnableEventEffects and DisableEventEffects on the
        /// interactor. IsActivatableEventEffectEnabled and IsPanEventEffectEnabled call different,
        /// feature-specific interactor methods.
        /// </summary>
        public static readonly DependencyProperty IsAllEventEffectsEnabledProperty = DependencyProperty.RegisterAttached(
           "IsAllEventEffectsEnabled", typeof(bool), typeof(Behaviors),
           new FrameworkElementPropertyMetadata(true, OnIsEventEffectEnabledChanged));

        public static void SetIsAllEventEffectsEnabled(this FrameworkElement element, bool isEventEffectEnabled)
        {
            element.SetValue(IsAllEventEffectsEnabledProperty, isEventEffectEnabled);
        }

        public static bool GetIsAllEventEffectsEnabled(this FrameworkElement element)
        {
            return element.GetValue<bool>(IsAllEventEffectsEnabledProperty);
        }

        /// <summary>
        /// Mirrors the activatable effect callback: it reads the current value and creates an
        /// interactor even when disabling.
        /// </summary>
        private static void OnIsEventEffectEnabledChanged(FrameworkElement element, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            var isEventEffectsEnabled = element.GetIsAllEventEffectsEnabled();
            var interactor = element.GetOrCreateInteractor();

            if (isEventEffectsEnabled)
            {
                interactor.EnableEventEffects();
            }
            else
            {
                interactor.DisableEventEffects();
            }
        }

        /// <summary>
        /// Switch for the gaze-aware behavior; defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsGazeAwareProperty = DependencyProperty.RegisterAttached(
           "IsGazeAware", typeof(bool), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // Enabling seeds the behavior with the element's current GazeAwareMode and
            // GazeAwareDelayTime, so values set earlier are not lost.
            if (element.GetIsGazeAware())
                element.GetOrCreateInteractor().WithGazeAware(behavior =>
                {
                    behavior.Mode = element.GetGazeAwareMode();
                    // GazeAwareDelayTime is read as milliseconds. For example, 250.0 becomes a
                    // 0.25 second TimeSpan, and the default 0.0 gives a zero delay.
                    behavior.DelayTime = TimeSpan.FromMilliseconds(element.GetGazeAwareDelayTime());
                });
            else
            {
                // As with IsActivatable, turning the flag off removes only the GazeAware behavior
                // and never creates an interactor.
                var interactor = AgentXaml.FindInteractor(element);
                if (interactor == null) return;
                interactor.RemoveBehavior(BehaviorType.GazeAware);
            }
        }

        /// <summary>
        /// Defaults to FastEnterDelayedExit. Changes reach an existing GazeAwareBehavior through
        /// ModifyBehavior.
        /// </summary>
        public static readonly DependencyProperty GazeAwareModeProperty = DependencyProperty.RegisterAttached(
            "GazeAwareMode", typeof(GazeAwareMode), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(GazeAwareMode.FastEnterDelayedExit, OnGazeAwareModeChanged));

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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            element.ModifyBehavior<GazeAwareBehavior>(behavior =>
            {
                behavior.Mode = element.GetGazeAwareMode();
            });
        }

        /// <summary>
        /// A double in milliseconds, defaulting to 0.0. It is converted to a TimeSpan both here and
        /// when the behavior is first created.
        /// </summary>
        public static readonly DependencyProperty GazeAwareDelayTimeProperty = DependencyProperty.RegisterAttached(
            "GazeAwareDelayTime", typeof(double), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            element.ModifyBehavior<GazeAwareBehavior>(behavior =>
            {
                behavior.DelayTime = TimeSpan.FromMilliseconds(element.GetGazeAwareDelayTime());
            });
        }

        /// <summary>
        /// Callback-free flag like HasActivationFocus: setting it touches nothing else here.
        /// </summary>
        public static readonly DependencyProperty HasGazeProperty = DependencyProperty.RegisterAttached(
            "HasGaze", typeof(bool), typeof(Behaviors), new FrameworkPropertyMetadata(false));

        public static void SetHasGaze(this FrameworkElement element, bool hasGaze)
        {
            element.SetValue(HasGazeProperty, hasGaze);
        }

        public static bool GetHasGaze(this FrameworkElement element)
        {
            return element.GetValue<bool>(HasGazeProperty);
        }

        /// <summary>
        /// Command bound to a GazeAwareBehavior event.
        /// </summary>
        public static readonly DependencyProperty HasGazeChangedCommandProperty = DependencyProperty.RegisterAttached(
            "HasGazeChangedCommand", typeof(ICommand), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // The parameter is a HasGazeChangedArgs built from the event's HasGaze value and the
            // interactor. The event name string must match the name the behavior raises under, or
            // the handler is never called.
            element.BindAttachedCommand<GazeAwareBehavior, HasGazeChangedEventArgs>(command, "WPF.HasGazeChangedCommand", "HazGazeChanged", 
                (interactor, args) => new HasGazeChangedArgs(args.HasGaze, interactor));
        }

        /// <summary>
        /// Bubbling event; handlers receive HasGazeChangedRoutedEventArgs.
        /// </summary>
        public static readonly RoutedEvent HasGazeChangedEvent = EventManager.RegisterRoutedEvent(
            "HasGazeChanged", RoutingStrategy.Bubble, typeof(EventHandler<HasGazeChangedRoutedEventArgs>), typeof(Behaviors));

        public static void AddHasGazeChangedHandler(this UIElement element, EventHandler<HasGazeChangedRoutedEventArgs> handler)
        {
            element.AddHandler(HasGazeChangedEvent, handler);
        }

        public static void RemoveHasGazeChangedHandler(this UIElement element, EventHandler<HasGazeChangedRoutedEventArgs> handler)
        {
            element.RemoveHandler(HasGazeChangedEvent, handler);
        }

        /// <summary>
        /// Marks the element as an occluder; defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsOccluderProperty = DependencyProperty.RegisterAttached(
            "IsOccluder", typeof(bool), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // Being an occluder needs only an interactor with no behavior, so enabling just makes
            // sure one exists.
            if (element.GetIsOccluder())
                element.GetOrCreateInteractor();
            else
            {
                var interactor = AgentXaml.FindInteractor(element);
                if (interactor == null) return;
                // An interactor that still has a behavior is left in place. For example, with
                // IsOccluder and IsPannable both true, clearing IsOccluder keeps the interactor
                // because Behaviors holds the pannable one. Only an interactor with no behaviors
                // is cleared with SetInteractor(null).
                if (interactor.Behaviors.Any()) return;
                element.SetInteractor(null);
            }
        }

        /// <summary>
        /// Defaults to true and drives the interactor's pan-specific Enable or Disable call. Like
        /// the other effect switches, it creates an interactor in either branch.
        /// </summary>
        public static readonly DependencyProperty IsPanEventEffectEnabledProperty = DependencyProperty.RegisterAttached(
           "IsPanEventEffectEnabled", typeof(bool), typeof(Behaviors),
           new FrameworkElementPropertyMetadata(true, OnIsPanEventEffectEnabledChanged));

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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            var isPanEventEffectEnabled = element.GetIsPanEventEffectEnabled();
            var interactor = element.GetOrCreateInteractor();

            if (isPanEventEffectEnabled)
            {
                interactor.EnablePanEventEffect();
            }
            else
            {
                interactor.DisablePanEventEffect();
            }
        }

        /// <summary>
        /// Switch for the pannable behavior; defaults to false.
        /// </summary>
        public static readonly DependencyProperty IsPannableProperty = DependencyProperty.RegisterAttached(
            "IsPannable", typeof(bool), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // Enabling seeds the behavior with the current PanningProfile and PanDirections, so
            // values set before IsPannable are applied.
            if (element.GetIsPannable())
                element.GetOrCreateInteractor().WithPannable(behavior =>
                {
                    behavior.Profile = element.GetPanningProfile();
                    behavior.AvailableDirections = element.GetPanDirections();
                });
            else
            {
                // Turning the flag off removes only the Pannable behavior, and only when an
                // interactor already exists.
                var interactor = AgentXaml.FindInteractor(element);
                if (interactor == null) return;
                interactor.RemoveBehavior(BehaviorType.Pannable);
            }
        }

        /// <summary>
        /// Defaults to NoRetrigger. Later changes reach an existing PannableBehavior through
        /// ModifyBehavior.
        /// </summary>
        public static readonly DependencyProperty PanningProfileProperty = DependencyProperty.RegisterAttached(
            "PanningProfile", typeof(PanningProfile), typeof(Behaviors),
            new FrameworkElementPropertyMetadata(PanningProfile.NoRetrigger, OnPanningProfileChanged));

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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            element.ModifyBehavior<PannableBehavior>(behavior =>
            {
                behavior.Profile = element.GetPanningProfile();
            });
        }

        /// <summary>
        /// Defaults to PanDirection.All. The value becomes the behavior's AvailableDirections, both
        /// at creation and on later changes.
        /// </summary>
        public static readonly DependencyProperty PanDirectionsAvailableProperty = DependencyProperty.RegisterAttached(
            "PanDirectionsAvailable", typeof(PanDirection), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            element.ModifyBehavior<PannableBehavior>(behavior =>
            {
                behavior.AvailableDirections = element.GetPanDirections();
            });
        }

        /// <summary>
        /// Command bound to the PannableBehavior's Pan event.
        /// </summary>
        public static readonly DependencyProperty PanningPanCommandProperty = DependencyProperty.RegisterAttached(
            "PanningPanCommand", typeof(ICommand), typeof(Behaviors),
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
            if (DesignerProperties.GetIsInDesignMode(element)) return;

            // For example, a Pan event with VelocityX 3 and VelocityY -2 executes the command with
            // PanArgs(3, -2, interactor).
            element.BindAttachedCommand<PannableBehavior, PanEventArgs>(command, "WPF.PanningPanCommand", "Pan",
                (interactor, args) => new PanArgs(args.VelocityX, args.VelocityY, interactor));
        }

        /// <summary>
        /// Command bound to the PannableBehavior's Step event. Its accessors take the element as an
        /// ordinary parameter rather than as an extension target.
        /// </summary>
        public static readonly DependencyProperty PanningStepCommandProperty = DependencyProperty.RegisterAttached(
            "PanningStepCommand", typeof(ICommand), typeof(Behaviors),
            new AttachedCommandPropertyMetadata(OnPanningStepCommandChanged));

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
            if (DesignerProperties.GetIsInDesignMode(element)) return;
            // "WPF.StepChangedCommand" names the observer and keys the handler, so it must differ
            // from "WPF.PanningPanCommand", which is bound to the same PannableBehavior.
            element.BindAttachedCommand<PannableBehavior, StepEventArgs>(command, "WPF.StepChangedCommand", "Step",
                (interactor, args) => new StepArgs(args.X, args.Y, args.Duration, interactor)                    );
        }

        /// <summary>
        /// Bubbling event; handlers receive PanRoutedEventArgs.
        /// </summary>
        public static readonly RoutedEvent PanningPanEvent = EventManager.RegisterRoutedEvent(
            "PanningPan", RoutingStrategy.Bubble, typeof(EventHandler<PanRoutedEventArgs>), typeof(Behaviors));

        public static void AddPanningPanHandler(this UIElement element, EventHandler<PanRoutedEventArgs> handler)
        {
            element.AddHandler(PanningPanEvent, handler);
        }

        public static void RemovePanningPanHandler(this UIElement element, EventHandler<PanRoutedEventArgs> handler)
        {
            element.RemoveHandler(PanningPanEvent, handler);
        }

        /// <summary>
        /// Bubbling event; handlers receive StepRoutedEventArgs. It is registered and exposed the
        /// same way as PanningPanEvent.
        /// </summary>
        public static readonly RoutedEvent PanningStepEvent = EventManager.RegisterRoutedEvent(
            "PanningStep", RoutingStrategy.Bubble, typeof(EventHandler<StepRoutedEventArgs>), typeof(Behaviors));

        public static void AddPanningStepHandler(this UIElement element, EventHandler<StepRoutedEventArgs> handler)
        {
            element.AddHandler(PanningStepEvent, handler);
        }

        public static void RemovePanningStepHandler(this UIElement element, EventHandler<StepRoutedEventArgs> handler)
        {
            element.RemoveHandler(PanningStepEvent, handler);
        }
    }

}
