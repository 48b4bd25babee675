using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Tobii.QuavaRia.Client.Interaction.Wpf;

namespace Tobii.GazeSelection.FrameworkAbstraction.QuavaRia
{
    /// <summary>
    /// The GazeElement class is a wrapper containing more information regarding
    /// a specific WPF element. Violating against the encapsulation principle
    /// but in a fair way.
    /// </summary>
    public class QuavaRiaWpfGazeElement : ClickHandledWpfGazeElement
    {
        private ICommand _activatedCommand;
        private object _activatedCommandParameter;
        /// <summary>
        /// Maps each caller's RoutedEventArgs callback to the adapter handed to the QuavaRia, so the
        /// exact same adapter instance can be passed back when removing it.
        /// </summary>
        private IDictionary<EventHandler<RoutedEventArgs>, EventHandler<RoutedActivateEventArgs>> _activatedHandlers;
        /// <summary>
        /// Maps each caller's callback to the pair of enter and leave handlers built for it, so
        /// both can be unregistered together.
        /// </summary>
        private IDictionary<EventHandler<HasGazeFocusChangedEventArgs>, QuavaRiaHasGazeChangedEventHandlerStorage> _hasGazeChangedEventHandlers;

        /// <summary>
        /// Constructs a Gaze Element from a WPF element.
        /// </summary>
        /// <param name="element">The WPF element to create the gaze element from.</param>
        public QuavaRiaWpfGazeElement(FrameworkElement element) : base(element)
        {
        }

        /// <summary>
        /// Used for getting and setting the command that will be executed when this element is activated.
        /// </summary>
        public ICommand ActivatedCommand
        {
            get { return _activatedCommand; }
            set
            {
                // Assigning the command re-evaluates CanExecute with the current parameter, so
                // setting the command after the parameter yields the final enabled state.
                _activatedCommand = value;
                UpdateElementIsEnabledState();
            }
        }

        /// <summary>
        /// Used for getting and setting the parameter that will be passed to the command that will be executed when this element is activated.
        /// </summary>
        public object ActivatedCommandParameter
        {
            get { return _activatedCommandParameter; }
            set
            {
                // CanExecute is re-run with the new parameter, because a command may allow one
                // parameter and refuse another.
                _activatedCommandParameter = value;
                UpdateElementIsEnabledState();
            }
        }

        /// <summary>
        /// Gets a collection of registered activated handlers.
        /// </summary>
        public IDictionary<EventHandler<RoutedEventArgs>, EventHandler<RoutedActivateEventArgs>> ActivatedHandlers
        {
            // Created lazily on first access, so an element with no activation callbacks never
            // allocates the dictionary; the getter never returns null.
            get
            {
                if (_activatedHandlers == null)
                {
                    _activatedHandlers = new Dictionary<EventHandler<RoutedEventArgs>, EventHandler<RoutedActivateEventArgs>>();
                }
                return _activatedHandlers;
            }
        }

        /// <summary>
        /// Gets a collection of registered focus enter/leave handlers.
        /// </summary>
        public IDictionary<EventHandler<HasGazeFocusChangedEventArgs>, QuavaRiaHasGazeChangedEventHandlerStorage> HasGazeChangedEventHandlers
        {
            get
            {
                if (_hasGazeChangedEventHandlers == null)
                {
                    _hasGazeChangedEventHandlers = new Dictionary<EventHandler<HasGazeFocusChangedEventArgs>, QuavaRiaHasGazeChangedEventHandlerStorage>();
                }
                return _hasGazeChangedEventHandlers;
            }
        }

        /// <summary>
        /// Only a command can disable the element: with no command set, IsEnabled is left as it is.
        /// Unlike the EyeX variant, CanExecuteChanged is not observed, so IsEnabled is recomputed
        /// only when the command or its parameter is assigned.
        /// </summary>
        private void UpdateElementIsEnabledState()
        {
            if (Element != null && _activatedCommand != null)
            {
                Element.IsEnabled = _activatedCommand.CanExecute(ActivatedCommandParameter);
            }
        }
    }
}
