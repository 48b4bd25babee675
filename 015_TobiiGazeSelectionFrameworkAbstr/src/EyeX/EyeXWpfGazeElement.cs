using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Tobii.Interaction;
using Tobii.Interaction.Wpf;

namespace Tobii.GazeSelection.FrameworkAbstraction.EyeX
{
    /// <summary>
    /// The GazeElement class is a wrapper containing more information regarding
    /// a specific WPF element. Violating against the encapsulation principle
    /// but in a fair way.
    /// </summary>
    public class EyeXWpfGazeElement : ClickHandledWpfGazeElement
    {
        private ICommand _activatedCommand;
        private object _activatedCommandParameter;
        /// <summary>
        /// Maps each caller's callback to the adapter registered with the engine, so the same
        /// adapter can later be removed.
        /// </summary>
        private IDictionary<EventHandler<RoutedEventArgs>, EventHandler<ActivationRoutedEventArgs>> _activatedHandlers;
        private IDictionary<EventHandler<HasGazeFocusChangedEventArgs>, EventHandler<HasGazeChangedRoutedEventArgs>> _hasGazeChangedHandlers;

        /// <summary>
        /// Constructs a Gaze Element from a WPF element.
        /// </summary>
        /// <param name="element">The WPF element to create the gaze element from.</param>
        public EyeXWpfGazeElement(FrameworkElement element) : base(element)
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
                // The handler is unsubscribed from the old command before it is replaced, so a
                // replaced command no longer changes this element's IsEnabled.
                if (_activatedCommand != null)
                {
                    _activatedCommand.CanExecuteChanged -= ActivatedCommandOnCanExecuteChanged;
                }

                _activatedCommand = value;

                // The enabled state is computed before subscribing, so the element matches the new
                // command even if it never raises CanExecuteChanged.
                UpdateElementIsEnabledState();

                if (_activatedCommand != null)
                {
                    _activatedCommand.CanExecuteChanged += ActivatedCommandOnCanExecuteChanged;
                }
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
                _activatedCommandParameter = value;
                UpdateElementIsEnabledState();
            }
        }

        /// <summary>
        /// Gets a collection of registered activated handlers.
        /// </summary>
        public IDictionary<EventHandler<RoutedEventArgs>, EventHandler<ActivationRoutedEventArgs>> ActivatedHandlers
        {
            // Created lazily on first access, so the getter never returns null.
            get
            {
                if (_activatedHandlers == null)
                {
                    _activatedHandlers = new Dictionary<EventHandler<RoutedEventArgs>, EventHandler<ActivationRoutedEventArgs>>();
                }

                return _activatedHandlers;
            }
        }

        /// <summary>
        /// Gets a collection of registered focus enter/leave handlers.
        /// </summary>
        public IDictionary<EventHandler<HasGazeFocusChangedEventArgs>, EventHandler<HasGazeChangedRoutedEventArgs>> HasGazeChangedHandlers
        {
            get
            {
                if (_hasGazeChangedHandlers == null)
                {
                    _hasGazeChangedHandlers = new Dictionary<EventHandler<HasGazeFocusChangedEventArgs>, EventHandler<HasGazeChangedRoutedEventArgs>>();
                }

                return _hasGazeChangedHandlers;
            }
        }

        /// <summary>
        /// Keeps IsEnabled in step whenever the command reports that CanExecute may have changed.
        /// </summary>
        private void ActivatedCommandOnCanExecuteChanged(object sender, EventArgs eventArgs)
        {
            UpdateElementIsEnabledState();
        }

        /// <summary>
        /// Only a command can disable the element: with no command set, IsEnabled is left as it is,
        /// even after a command is cleared.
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
