/*
 * Connects WPF elements to eye-tracking interaction through a Tobii Interaction `Host`. The
 * constructor creates an interactor agent named after the application and adds it to the host, and
 * `Dispose` removes and disposes it. Each public setter first makes sure the element is stored
 * through the base class and silently returns if storing fails. It then writes attached
 * properties, usually writing a different value first and then the requested one. Callbacks are
 * wrapped, and the wrappers are kept in per-element dictionaries keyed by the caller's delegate so
 * that removal can find them. The `Register`, `Release` and `Click` overrides run the agent side:
 * they add or remove interactors, undo handlers and raise activation.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ZalreRia.SharedComponents.Utilities;
using Tobii.GazeSelection.FrameworkAbstraction;
using Tobii.Interaction;
using Tobii.Interaction.Wpf;
using Tobii.GazeSelection.EyeAssistInteraction;

namespace Tobii.GazeSelection.FrameworkAbstraction.EyeX
{
    public class EyeXWpfPropertiesController : WpfPropertiesControllerBase<EyeXWpfGazeElement>
    {
        private readonly Host _host;
        private readonly EyeAssistWpfInteractorAgent _agent;

        /// <summary>
        /// Runs once before the type is first used, so every gaze element the factory creates for
        /// this controller is an `EyeXWpfGazeElement` wrapping the given element.
        /// </summary>
        static EyeXWpfPropertiesController()
        {
            WpfGazeElementFactory.RegisterCreator<EyeXWpfGazeElement> (e => new EyeXWpfGazeElement (e));
        }

        public EyeXWpfPropertiesController( Host host, string applicationName)
        {
            _host = host;

            // The agent name is "Wpf_Agent_" followed by the application name; for "Reader" that
            // gives "Wpf_Agent_Reader".
            _agent = new EyeAssistWpfInteractorAgent (
                "Wpf_Agent_" + applicationName,
                host);

            host.AddInteractorAgent (_agent);
        }

        public override void SetIsActivatable(FrameworkElement element, bool isActivatable)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored (element))
            {
                bool storeResult;
                // `TryStore` reports success only through the out flag; when it is false the
                // requested setting is dropped with no error.
                TryStore (element, out storeResult);

                if (!storeResult)
                {
                    return;
                }
            }

            // Force an activatble behavior update. Otherwise page navigation would only work once
            Behaviors.SetIsActivatable(element, !isActivatable);
            // Writing the opposite value first makes the final write a real change, so
            // property-changed handling runs even when the element already holds `isActivatable`.
            Behaviors.SetIsActivatable(element, isActivatable);

            // Need to update EventEffect (just like IsActivatable). This is to support MVVM when Button state (IsEnabled state, Ex) has been refreshed.
            Behaviors.SetIsActivatableEventEffectEnabled(element, true);
            // Toggling true then false leaves the event effect disabled but forces it to be
            // re-evaluated, as with `IsActivatable` above.
            Behaviors.SetIsActivatableEventEffectEnabled(element, false);

            // The eye-assist region flag follows the same value as activatable.
            EyeAssistWpfInteractor.SetIsEyeAssistRegion(element, isActivatable);

            // `Release` undoes this through `RemoveClickHandlers`.
            AddClickHandlers(element);
        }

        public override void SetIsGazeAware(FrameworkElement element, bool isGazeAware)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored (element))
            {
                bool storeResult;
                TryStore (element, out storeResult);

                if (!storeResult)
                {
                    return;
                }
            }

            // Force an gazeaware behavior update. Otherwise page navigation would only work once
            Behaviors.SetIsGazeAware(element, !isGazeAware);
            // Same opposite-then-target write as in `SetIsActivatable`, so the gaze-aware change
            // is always applied.
            Behaviors.SetIsGazeAware(element, isGazeAware);
        }

        /// <summary>
        /// Set whether to ignore command bindings or not. 
        /// This setting is discontinued for this controller and has no effect.
        /// </summary>
        /// <param name="element">Element</param>
        /// <param name="value">True to ignore Command Bindings. False to keep default behavior.</param>
        public override void SetIgnoreCommandBinding(System.Windows.FrameworkElement element, bool value)
        {
            // Discontinued
        }

        public override void SetActivationMethod(
            FrameworkElement element,
            string activationMethod)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored (element))
            {
                bool storeResult;
                TryStore (element, out storeResult);

                if (!storeResult)
                {
                    return;
                }
            }

            // Force an activation method behavior update.
            EyeAssistWpfInteractor.SetActivationMethod(element, null);
            // Writing null first guarantees a change even when the same method string is set
            // again.
            EyeAssistWpfInteractor.SetActivationMethod(element, activationMethod);
        }

        public override void SetDwellTime(FrameworkElement element, int dwellTime)
        {
            // Negative dwell times are ignored, while zero is accepted.
            if (element == null || dwellTime < 0)
            {
                return;
            }

            if (!IsStored (element))
            {
                bool storeResult;
                TryStore (element, out storeResult);

                if (!storeResult)
                {
                    return;
                }
            }

            // Force a dwell time behavior update. Otherwise page navigation would only work once
            EyeAssistWpfInteractor.SetDwellTime(element, dwellTime + 1);
            // The first write uses a value that differs by one, so the final write always changes
            // the property; for 500 this writes 501, then 500.
            EyeAssistWpfInteractor.SetDwellTime(element, dwellTime);
        }

        public override void SetIsAlwaysInteractive(FrameworkElement element, bool isAlwaysInteractive)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored (element))
            {
                bool storeResult;
                TryStore (element, out storeResult);

                if (!storeResult)
                {
                    return;
                }
            }

            // Force an always interactive behavior update. Otherwise page navigation would only work once
            EyeAssistWpfInteractor.SetIsAlwaysInteractive(element, !isAlwaysInteractive);
            // Opposite-then-target write, as in the other boolean setters.
            EyeAssistWpfInteractor.SetIsAlwaysInteractive(element, isAlwaysInteractive);
        }

        public override void SetActivatedCommand(FrameworkElement element, ICommand command)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored (element))
            {
                bool storeResult;
                TryStore (element, out storeResult);

                if (!storeResult)
                {
                    return;
                }
            }

            // Any earlier wrapper is cleared first, so passing a null command leaves no command
            // attached to the element.
            Behaviors.SetActivatedCommand(element, null);

            var gazeElement = Retrieve (element);
            // The raw command is kept on the gaze element, and `Release` sets it back to null.
            gazeElement.ActivatedCommand = command;

            if (command == null)
            {
                return;
            }

            // The wrapper ignores the parameter the behavior passes in and reads
            // `ActivatedCommandParameter` at execution time, so a later
            // `SetActivatedCommandParameter` takes effect without re-wrapping. Its can-execute
            // function returns true.
            Behaviors.SetActivatedCommand(element, new ZalreRia.SharedComponents.Utilities.Command
                (parameter => 
                    {
                        object commandParameter = null;

                        // The element is looked up when the command runs; if no gaze element is
                        // found, the command executes with a null parameter.
                        var gazeElm = Retrieve(element);
                        if (gazeElm != null)
                        {
                            commandParameter = gazeElm.ActivatedCommandParameter;
                        }

                        command.Execute(commandParameter);
                    }, 
                 parameter =>
                    {
                        return true;
                    })
            );
        }

        public override void SetActivatedCommandParameter(FrameworkElement element, object parameter)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored (element))
            {
                bool storeResult;
                TryStore (element, out storeResult);

                if (!storeResult)
                {
                    return;
                }
            }

            // The value is only stored here; the wrapper built in `SetActivatedCommand` reads it
            // on activation.
            Retrieve (element).ActivatedCommandParameter = parameter;
        }

        public override void AddActivationCallback(FrameworkElement element, EventHandler<RoutedEventArgs> callback)
        {
            if (element == null)
            {
                return;
            }

            // The lock covers both storing and the handler dictionary, so concurrent add and
            // remove calls for the same element don't interleave.
            lock (Lock)
            {
                if (!IsStored (element))
                {
                    bool storeResult;
                    TryStore (element, out storeResult);

                    if (!storeResult)
                    {
                        return;
                    }
                }

                var gazeElement = Retrieve (element);

                // A callback that is already registered is not added again, so each callback has
                // exactly one wrapper and one subscription.
                if (gazeElement.ActivatedHandlers.ContainsKey (callback))
                {
                    return;
                }

                // Creating a delegate from the callback yields a new delegate object, which is why
                // it is kept in the dictionary: removal must pass this same instance.
                var eventHandler = new EventHandler<ActivationRoutedEventArgs> (callback);

                gazeElement.ActivatedHandlers [callback] = eventHandler;

                Behaviors.AddActivatedHandler (element, eventHandler);
            }
        }

        public override void RemoveActivationCallback(FrameworkElement element, EventHandler<RoutedEventArgs> callback)
        {
            if (element == null)
            {
                return;
            }

            lock (Lock)
            {
                // Unlike the add methods, removal never stores an unknown element; it just
                // returns.
                if (!IsStored (element))
                {
                    return;
                }

                var gazeElement = Retrieve (element);

                if (!gazeElement.ActivatedHandlers.ContainsKey (callback))
                {
                    return;
                }

                var eventHandler = gazeElement.ActivatedHandlers [callback];

                // The stored wrapper is removed from the behavior before its dictionary entry,
                // which keeps the dictionary and the subscriptions matched.
                Behaviors.RemoveActivatedHandler (element, eventHandler);
                gazeElement.ActivatedHandlers.Remove (callback);
            }
        }

        public override void AddHasGazeCallback (FrameworkElement element, EventHandler<HasGazeFocusChangedEventArgs> callback)
        {
            if (element == null)
            {
                return;
            }

            lock (Lock)
            {
                if (!IsStored (element))
                {
                    bool storeResult;
                    TryStore (element, out storeResult);

                    if (!storeResult)
                    {
                        return;
                    }
                }

                var gazeElement = Retrieve (element);

                if (gazeElement.HasGazeChangedHandlers.ContainsKey (callback))
                {
                    return;
                }

                // convert from an EventHandler<HasGazeChangedRoutedEventArgs> to a EventHandler<HasGazeFocusChangedEventArgs>
                var wrappedEventHandler = new EventHandler<HasGazeChangedRoutedEventArgs> ((s, e) =>
                    {
                        callback (s, new HasGazeFocusChangedEventArgs (e.HasGaze));
                    });

                gazeElement.HasGazeChangedHandlers [callback] = wrappedEventHandler;

                Behaviors.AddHasGazeChangedHandler (element, wrappedEventHandler);
            }
        }

        public override void RemoveHasGazeCallback (FrameworkElement element, EventHandler<HasGazeFocusChangedEventArgs> callback)
        {
            if (element == null)
            {
                return;
            }

            lock (Lock)
            {
                if (!IsStored (element))
                {
                    return;
                }

                var gazeElement = Retrieve (element);

                if (!gazeElement.HasGazeChangedHandlers.ContainsKey (callback))
                {
                    return;
                }

                // The wrapper from `AddHasGazeCallback` is needed because a newly built lambda
                // would not match the subscribed delegate.
                var wrappedEventHandler = gazeElement.HasGazeChangedHandlers [callback];

                Behaviors.RemoveHasGazeChangedHandler (element, wrappedEventHandler);
                gazeElement.HasGazeChangedHandlers.Remove (callback);
            }
        }
        #region Overrides and implementations

        protected override void Dispose(bool disposeManaged)
        {
            // The base cleanup runs first, and the agent is torn down only on managed disposal.
            base.Dispose (disposeManaged);

            if (disposeManaged)
            {
                // remove and dispose the interactor agent
                if (_agent != null)
                {
                    // The agent is disposed even when there is no host to remove it from.
                    if (_host != null)
                    {
                        _host.RemoveInteractorAgent (_agent);
                    }

                    _agent.Dispose ();
                }
            }
        }

        protected override void Register(FrameworkElement element)
        {
            // An interactor is added only when none exists or the existing one is marked deleted,
            // so a repeated `Register` does not add duplicates.
            var interactor = _agent.FindInteractor(element);

            // Note! old and new interactor will point to same instance when navigation, interactor will then have status IsDeleted set to true,
            // thats why we need to double check.
            if (interactor == null || interactor.IsDeleted )
            {
                _agent.AddInteractorFor(element);
            }
        }

        protected override void Release(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }

            // remove and dispose the interactor
            _agent.RemoveInteractor(element);

            // Remove our custom event. By default our custom event removed in OnDeactivated, but if there's no previous interactor there won't be any event to remove
            RemoveClickHandlers(element);
            // The region callbacks are removed by delegate; if they were never added, the remove
            // methods return without effect.
            RemoveActivationCallback(element, WpfRegionProperties.RegionActivationCallback);
            RemoveHasGazeCallback(element, WpfRegionProperties.RegionHasGazeCallback);

            // The command is cleared before `Unstore` while the gaze element can still be
            // retrieved; a null result is tolerated.
            var gazeElement = Retrieve (element);
            if (gazeElement != null)
            {
                gazeElement.ActivatedCommand = null;
            }

            // Don't need the element as one time guard anymore
            Unstore (element);
        }

        protected override void Click(FrameworkElement element)
        {
            var interactor = _agent.FindInteractor (element);

            // The interactor may be null if none exists for the element, and it is passed through
            // into the event args as it is.
            element.RaiseEvent (new ActivationRoutedEventArgs (interactor));

            var activatedCommand = Behaviors.GetActivatedCommand (element);

            if (activatedCommand != null)
            {
                // The command receives `ActivatedArgs`, but a wrapper set by `SetActivatedCommand`
                // ignores this argument and uses the stored parameter instead.
                activatedCommand.Execute (new ActivatedArgs (interactor));
            }
        }

        #endregion
    }
}
