/*
 * Keeps registered views as named states and switches between them. SetTransitionOrder fixes the
 * sequence of names that TransitionForward walks. TransitionTo switches to any registered name,
 * calling OnExited on the old view model before OnEntered on the new one. An index links the two:
 * jumping to a name in the order moves the index there, so the next forward step continues from
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Briteza.Bundle.Models.Logging;

namespace Briteza.Bundle.ViewModels.Navigation
{
    public class Navigator : INavigator
    {
        private readonly ILogger _logger;
        private readonly IDictionary<string, IState> _states;

        /// <summary>
        /// -1 means before the first view, so the first TransitionForward goes to index 0.
        /// </summary>
        private int _currentStateIndex = -1;
        private IList<string> _transitionOrder;

        public Navigator(ILogger logger)
        {
            _logger = logger;
            _states = new Dictionary<string, IState>();
        }

        public IState CurrentState { get; set; }

        public void AddView(FrameworkElement view, IStateViewModel viewModel)
        {
            if (view == null) { throw new ArgumentNullException(nameof(view)); }
            if (viewModel == null) { throw new ArgumentNullException(nameof(viewModel)); }

            var state = new State(view, viewModel);
            // Keys are view type names, so Dictionary.Add throws on a second view of the same
            // type.
            _states.Add(state.Name, state);

            _logger.Information($"Added view: {state.Name}");
        }

        public void SetTransitionOrder(IEnumerable<string> views)
        {
            if (views == null) { throw new ArgumentNullException(nameof(views)); }

            _transitionOrder = new List<string>(views);

            _logger.Information($"Set flow to: {string.Join(", ", views)}");
        }

        public IState TransitionForward()
        {
            if (_transitionOrder == null)
            {
                _logger.Warning("Transition order has not been specified!");

                return null;
            }

            // Clamped to the last index, so at the end the index stays put. With 3 names and the
            // index at 2, min(3, 2) = 2 equals the current index and null is returned. An empty
            // order gives min(0, -1) = -1, which also returns null.
            var nextStateIndex = Math.Min(_currentStateIndex + 1, _transitionOrder.Count - 1);
            if (_currentStateIndex == nextStateIndex)
            {
                _logger.Warning("Already on the last view!");

                return null;
            }

            _currentStateIndex = nextStateIndex;

            var nextTransitionKey = _transitionOrder[_currentStateIndex];
            _logger.Information($"Next view is: {nextTransitionKey}");

            return TransitionTo(nextTransitionKey);
        }

        public IState TransitionTo(string name)
        {
            if (!string.IsNullOrWhiteSpace(name) && _states.ContainsKey(name))
            {
                // Names outside the order leave the index alone, so stepping forward from a side
                // view resumes after the last flow view. This line also needs SetTransitionOrder
                // to have been called.
                var nextStateIndex = _transitionOrder.IndexOf(name);
                if (nextStateIndex > -1)
                {
                    _logger.Information($"View is part of flow, setting current view index to: {nextStateIndex}");
                    _currentStateIndex = nextStateIndex;
                }

                // Selecting the current state again exits it and then re-enters it.
                CurrentState?.ViewModel.OnExited();

                var state = _states[name];
                CurrentState = state;
                CurrentState?.ViewModel.OnEntered();

                return state;
            }

            _logger.Error($"Could not find view: {name}");
            // An unknown name keeps the current state, which the window goes on showing.
            return null;
        }
    }
}
