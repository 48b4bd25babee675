using System;
using System.Windows;
using System.Windows.Input;
using Tobii.QuavaRia.Client;
using Tobii.QuavaRia.Client.Interaction;
using Tobii.QuavaRia.Client.Interaction.Wpf;

namespace Tobii.GazeSelection.FrameworkAbstraction.QuavaRia
{
    /// <summary>
    /// A properties controller capable of modifying gaze reactive
    /// properties of WPF elements using the QuavaRia library.
    /// </summary>
    public class QuavaRiaWpfPropertiesController : WpfPropertiesControllerBase<QuavaRiaWpfGazeElement>
    {
        /// <summary>
        /// Runs once before the first use of this type, so the factory can create
        /// QuavaRiaWpfGazeElement instances for any element this controller stores.
        /// </summary>
        static QuavaRiaWpfPropertiesController()
        {
            WpfGazeElementFactory.RegisterCreator<QuavaRiaWpfGazeElement>(element => new QuavaRiaWpfGazeElement(element));
        }

        /// <summary>
        /// Sets whether a focused element should be activated by gaze.
        /// </summary>
        /// <param name="element">The focused element.</param>
        /// <param name="isActivatable">Specifies whether the focused element can be activated by gaze.</param>
        public override void SetIsActivatable(FrameworkElement element, bool isActivatable)
        {
            if (element == null)
            {
                return;
            }

            // Every setter stores the element first so a gaze element exists for it; if storing
            // fails the call does nothing and no QuavaRia property is set.
            if (!IsStored(element))
            {
                bool stored;
                TryStore(element, out stored);
                if (!stored)
                {
                    return;
                }
            }

            // The element becomes an interaction region only while activatable; this property is
            // also what registers it with the QuavaRia, so Register does nothing.
            WindowBoundInteraction.SetIsInteractionRegion(element, isActivatable);

            // A non-activatable element gets click handlers instead, so a click still activates it
            // through Click below; becoming activatable removes them so activation comes from gaze
            // alone.
            if (!isActivatable)
            {
                AddClickHandlers(element);
            }
            else
            {
                RemoveClickHandlers(element);
            }
        }

        /// <summary>
        /// Sets whether a focused element should receive a gaze focus enter event.
        /// </summary>
        /// <param name="element">The focused element.</param>
        /// <param name="isGazeAware">Specifies whether the focused element should receive a gaze focus enter event.</param>
        public override void SetIsGazeAware(FrameworkElement element, bool isGazeAware)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored(element))
            {
                bool stored;
                TryStore(element, out stored);
                if (!stored)
                {
                    return;
                }
            }

            WindowBoundInteraction.SetHasFocus(element, isGazeAware);
        }

        /// <summary>
        /// Sets whether an element should ignore command bindings when activated.
        /// </summary>
        /// <param name="element">The element to ignore command bindings for.</param>
        /// <param name="value">True to ignore command bindings for this element; false to accept them.</param>
        public override void SetIgnoreCommandBinding(FrameworkElement element, bool value)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored(element))
            {
                bool stored;
                TryStore(element, out stored);
                if (!stored)
                {
                    return;
                }
            }

            WindowBoundInteraction.SetIgnoreCommandBinding(element, value);
        }

        /// <summary>
        /// Sets the method of activation.
        /// </summary>
        /// <param name="element">The element to set the method of activation for.</param>
        /// <param name="activationMethod">The method of activation for the element.</param>
        public override void SetActivationMethod(FrameworkElement element, string activationMethod)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored(element))
            {
                bool stored;
                TryStore(element, out stored);
                if (!stored)
                {
                    return;
                }
            }

            // Parsing ignores case, so "dwell" and "Dwell" match the same member; a null, empty or
            // unknown name falls back to Gaze rather than failing.
            if (!Enum.TryParse(activationMethod, true, out ActivationMethod activationMethodAsEnum))
            {
                activationMethodAsEnum = ActivationMethod.Gaze;
            }

            WindowBoundInteraction.SetActivationMethod(element, activationMethodAsEnum);
        }

        /// <summary>
        /// Sets how long the gaze needs to focus on the element before being activated.
        /// </summary>
        /// <param name="element">The element to set dwell time for.</param>
        /// <param name="dwellTime">The time in milliseconds.</param>
        public override void SetDwellTime(FrameworkElement element, int dwellTime)
        {
            // A negative dwell time is ignored and leaves the previous value in place; zero is
            // accepted and passed on as TimeSpan.Zero.
            if (element == null || dwellTime < 0)
            {
                return;
            }

            if (!IsStored(element))
            {
                bool stored;
                TryStore(element, out stored);
                if (!stored)
                {
                    return;
                }
            }

            // Milliseconds are converted here, for example 750 becomes a TimeSpan of 0.75 seconds.
            WindowBoundInteraction.SetDwellTime(element, TimeSpan.FromMilliseconds(dwellTime));
        }

        /// <summary>
        /// Sets whether an element can be activated outside the Key Mapping window.
        /// </summary>
        /// <param name="element">The element to set as always interactive or not.</param>
        /// <param name="isAlwaysInteractive">True to make this element as always interactive; false to make it interactive only within the Key Mapping window.</param>
        public override void SetIsAlwaysInteractive(FrameworkElement element, bool isAlwaysInteractive)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored(element))
            {
                bool stored;
                TryStore(element, out stored);
                if (!stored)
                {
                    return;
                }
            }

            WindowBoundInteraction.SetAlwaysInteractive(element, isAlwaysInteractive);
        }

        /// <summary>
        /// Sets the command that will be executed on activation.
        /// </summary>
        /// <param name="element">The element to set the command for.</param>
        /// <param name="command">The command to be executed when the element is activated.</param>
        public override void SetActivatedCommand(FrameworkElement element, ICommand command)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored(element))
            {
                bool stored;
                TryStore(element, out stored);
                if (!stored)
                {
                    return;
                }
            }

            // The command is kept both on the QuavaRia attached property, which Click reads back,
            // and on the gaze element, which derives IsEnabled from it.
            WindowBoundInteraction.SetCommand(element, command);
            Retrieve(element).ActivatedCommand = command;
        }

        /// <summary>
        /// Sets the parameter provided to the command that will be executed upon activation.
        /// </summary>
        /// <param name="element">The element to set the command parameter for.</param>
        /// <param name="parameter">The parameter to be provided to the element's command when the element is activated.</param>
        public override void SetActivatedCommandParameter(FrameworkElement element, object parameter)
        {
            if (element == null)
            {
                return;
            }

            if (!IsStored(element))
            {
                bool stored;
                TryStore(element, out stored);
                if (!stored)
                {
                    return;
                }
            }

            WindowBoundInteraction.SetCommandParameter(element, parameter);
            Retrieve(element).ActivatedCommandParameter = parameter;
        }

        /// <summary>
        /// Adds a callback that is run when the element is activated.
        /// </summary>
        /// <param name="element">The element to add the callback for.</param>
        /// <param name="callback">The callback to add.</param>
        public override void AddActivationCallback(FrameworkElement element, EventHandler<RoutedEventArgs> callback)
        {
            if (element == null)
            {
                return;
            }

            // The lock makes the duplicate check, the dictionary write and the QuavaRia registration
            // one step, so two threads cannot register the same callback twice.
            lock (Lock)
            {
                if (!IsStored(element))
                {
                    bool stored;
                    TryStore(element, out stored);
                    if (!stored)
                    {
                        return;
                    }
                }

                QuavaRiaWpfGazeElement gazeElement = Retrieve(element);

                // Adding a callback that is already present is a no-op, so the adapter is
                // registered at most once per callback.
                if (gazeElement.ActivatedHandlers.ContainsKey(callback))
                {
                    return;
                }

                // A new delegate wraps the callback; it is kept in the dictionary because an
                // equal-looking delegate created later could not be used to remove this one.
                EventHandler<RoutedActivateEventArgs> activatedHandler = callback.Invoke;
                gazeElement.ActivatedHandlers[callback] = activatedHandler;
                WindowBoundInteraction.AddActivateHandler(element, activatedHandler);
            }
        }

        /// <summary>
        /// Removes a callback that is run when the element is activated.
        /// </summary>
        /// <param name="element">The element to remove the callback for.</param>
        /// <param name="callback">The callback to remove.</param>
        public override void RemoveActivationCallback(FrameworkElement element, EventHandler<RoutedEventArgs> callback)
        {
            if (element == null)
            {
                return;
            }

            lock (Lock)
            {
                // Unlike RemoveHasGazeCallback, this stores an element not stored yet, even though
                // such an element can have no callbacks to remove.
                if (!IsStored(element))
                {
                    bool stored;
                    TryStore(element, out stored);
                    if (!stored)
                    {
                        return;
                    }
                }

                QuavaRiaWpfGazeElement gazeElement = Retrieve(element);

                if (!gazeElement.ActivatedHandlers.ContainsKey(callback))
                {
                    return;
                }

                // The stored adapter is unregistered before its entry is dropped, so the
                // registered handler stays reachable until it is removed.
                EventHandler<RoutedActivateEventArgs> activatedHandler = gazeElement.ActivatedHandlers[callback];
                WindowBoundInteraction.RemoveActivateHandler(element, activatedHandler);
                gazeElement.ActivatedHandlers.Remove(callback);
            }
        }

        /// <summary>
        /// Adds a callback that is run when the element receives either a GotFocus or LostFocus event.
        /// </summary>
        /// <param name="element">The element to add the callback for.</param>
        /// <param name="callback">The callback to add.</param>
        public override void AddHasGazeCallback(FrameworkElement element, EventHandler<HasGazeFocusChangedEventArgs> callback)
        {
            if (element == null)
            {
                return;
            }

            lock (Lock)
            {
                if (!IsStored(element))
                {
                    bool stored;
                    TryStore(element, out stored);
                    if (!stored)
                    {
                        return;
                    }
                }

                QuavaRiaWpfGazeElement tracker = Retrieve(element);

                if (tracker.HasGazeChangedEventHandlers.ContainsKey(callback))
                {
                    return;
                }

                // Each change is passed on as a HasGazeFocusChangedEventArgs, with true on focus
                // enter and false on focus leave.
                RoutedEventHandler focusEnterHandler = (sender, args) => callback.Invoke(sender, new HasGazeFocusChangedEventArgs(true));
                RoutedEventHandler focusLeaveHandler = (sender, args) => callback.Invoke(sender, new HasGazeFocusChangedEventArgs(false));

                tracker.HasGazeChangedEventHandlers[callback] = new QuavaRiaHasGazeChangedEventHandlerStorage(focusEnterHandler, focusLeaveHandler);
                WindowBoundInteraction.AddFocusEnterHandler(element, focusEnterHandler);
                WindowBoundInteraction.AddFocusLeaveHandler(element, focusLeaveHandler);
            }
        }

        /// <summary>
        /// Removes a callback that is run when the element receives either a GotFocus or LostFocus event.
        /// </summary>
        /// <param name="element">The element to remove the callback for.</param>
        /// <param name="callback">The callback to remove.</param>
        public override void RemoveHasGazeCallback(FrameworkElement element, EventHandler<HasGazeFocusChangedEventArgs> callback)
        {
            if (element == null)
            {
                return;
            }

            lock (Lock)
            {
                // An element that was never stored can have no callbacks, so nothing is stored
                // just to remove one.
                if (!IsStored(element))
                {
                    return;
                }

                QuavaRiaWpfGazeElement tracker = Retrieve(element);

                if (!tracker.HasGazeChangedEventHandlers.ContainsKey(callback))
                {
                    return;
                }

                QuavaRiaHasGazeChangedEventHandlerStorage handlers = tracker.HasGazeChangedEventHandlers[callback];
                WindowBoundInteraction.RemoveFocusEnterHandler(element, handlers.Enter);
                WindowBoundInteraction.RemoveFocusLeaveHandler(element, handlers.Leave);
                tracker.HasGazeChangedEventHandlers.Remove(callback);
            }
        }

        /// <summary>
        /// Clearing the interaction region unregisters the element from the QuavaRia before its gaze
        /// element is dropped.
        /// </summary>
        protected override void Release(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }

            WindowBoundInteraction.SetIsInteractionRegion(element, false);
            Unstore(element);
        }

        protected override void Register(FrameworkElement element)
        {
            // Do nothing, QuavaRia don't need to do more than set IsInteractionRegion for the element to be registered.
        }

        protected override void Dispose(bool disposeManaged)
        {
            base.Dispose(disposeManaged);
        }

        /// <summary>
        /// Simulates a gaze activation: raises ActivateEvent with source Interactor, then runs the
        /// command stored on the element, if any, with its stored parameter. A null command runs
        /// nothing.
        /// </summary>
        protected override void Click(FrameworkElement element)
        {
            element.RaiseEvent(new RoutedActivateEventArgs(WindowBoundInteraction.ActivateEvent, element, ActivationSource.Interactor));
            ICommand command = WindowBoundInteraction.GetCommand(element);
            command?.Execute(WindowBoundInteraction.GetCommandParameter(element));
        }
    }
}
