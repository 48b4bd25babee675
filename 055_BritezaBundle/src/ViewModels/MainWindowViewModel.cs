/*
 * Hosts whichever state the navigator reports as current, exposing its view and view model for
 * binding. Each state change rewires the transition-request events to the new view model, and
 * closing asks for confirmation except in the start, finish and error states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Briteza.Bundle.Models.Logging;
using Briteza.Bundle.Utils;
using Briteza.Bundle.ViewModels.EventArgs;
using Briteza.Bundle.ViewModels.Navigation;
using Briteza.Bundle.Views;

namespace Briteza.Bundle.ViewModels
{
	public class MainWindowViewModel : ViewModelBase
	{
		private readonly ILogger _logger;
		private readonly INavigator _navigator;
		private readonly IEnumerable<string> _statesExemptFromExitConfirmation;
		private FrameworkElement _currentView;
		private IStateViewModel _currentViewModel;

		public MainWindowViewModel(
			ILogger logger,
			INavigator navigator)
		{
			_logger = logger;
			_navigator = navigator;
			_statesExemptFromExitConfirmation = new[]
			{
				"StartView",
				"FinishView",
				"ErrorView"
			};

			CloseCommand = new Command(Close);

			// The initial state is applied last, after CloseCommand exists, so its view model is
			// hooked up from the start.
			ChangeState(navigator.CurrentState);
		}

		public event EventHandler<ViewChangedEventArgs> ViewChanged;

		public FrameworkElement CurrentView
		{
			get => _currentView;
			private set
			{
				var previousView = _currentView;

				_currentView = value;

				RaisePropertyChanged(nameof(CurrentView));
				// ViewChanged fires after PropertyChanged and carries both the old and the new
				// view, the old one being null on the first change.
				ViewChanged?.Invoke(this, new ViewChangedEventArgs(previousView, _currentView));
			}
		}

		public IStateViewModel CurrentViewModel
		{
			get => _currentViewModel;
			private set
			{
				_currentViewModel = value;
				RaisePropertyChanged(nameof(CurrentViewModel));
			}
		}

		public ICommand CloseCommand { get; }

		private void Close(object parameter)
		{
			string stateName = _navigator.CurrentState?.Name;
			// Names match ignoring case; a null state name matches none of them, so the
			// confirmation is shown.
			bool shouldShowConfirmation = !_statesExemptFromExitConfirmation
				.Contains(stateName, StringComparer.OrdinalIgnoreCase);

			if (!shouldShowConfirmation)
			{
				Application.Current.Shutdown();
				return;
			}

			var dialog = new ExitConfirmationWindow {Owner = Application.Current.MainWindow};

			// ShowDialog returns a nullable bool, and only true shuts down, while false or null
			// keeps the installer running.
			if (dialog.ShowDialog() == true)
			{
				Application.Current.Shutdown();
			}
		}

		private void ChangeState(IState state)
		{
			// A null state is logged and ignored, leaving the current view and its subscriptions
			// in place.
			if (state == null)
			{
				_logger.Warning("State was null!");
				return;
			}

			_logger.Information("Changing view to: " + state.Name);
			
			// The old view model is detached before being replaced, so its later requests can no
			// longer change the state.
			if (CurrentViewModel != null)
			{
				CurrentViewModel.TransitionForwardRequest -= OnTransitionForwardRequest;
				CurrentViewModel.TransitionToRequest -= OnTransitionToRequest;
			}

			CurrentView = state.View;
			CurrentViewModel = state.ViewModel;

			if (CurrentViewModel != null)
			{
				CurrentViewModel.TransitionForwardRequest += OnTransitionForwardRequest;
				CurrentViewModel.TransitionToRequest += OnTransitionToRequest;
			}
		
			_logger.Information("New view: " + state.Name);
		}

		private void OnTransitionForwardRequest(object sender, System.EventArgs e)
		{
			_logger.Information("Going to next view.");
			ChangeState(_navigator.TransitionForward());
		}

		private void OnTransitionToRequest(object sender, TransitionEventArgs args)
		{
			_logger.Information("Going to view: " + args.StateName);
			ChangeState(_navigator.TransitionTo(args.StateName));
		}
	}
}
