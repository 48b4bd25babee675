/*
 * Connects the view, gaze controller, typing controller, acquisition profile and focus manager
 * through event handlers, all added in the constructor. A change in gaze or typing refreshes the
 * view's visibility. Escape, arriving keyboard focus, a change of target window, a session switch
 * or a power-mode change hide the view at once, and the first three of these also reset the gaze
 * controller. Showing or hiding the visualization turns the acquisition profile and focus
 * listening on or off. A typed trigger key makes the focus manager move focus first.
 */
using System;
using Microsoft.Win32;
using Tobii.EyeX.Automation;

namespace Tobii.EyeX.Interaction.Modules.JustType
{
	internal class JustTypeCore
	{
		private readonly JustTypeGazeController _gazeController;
		private readonly Views.JustTypeView _view;
		private readonly TypingController _typingController;
		private readonly JustTypeAcquisitionProfile _acquisitionProfile;
		private readonly JustTypeFocusManager _focusManager;

		public JustTypeCore(JustTypeGazeController gazeController, Views.JustTypeView view,
			TypingController typingController, JustTypeAcquisitionProfile acquisitionProfile,
			JustTypeFocusManager focusManager)
		{
			_gazeController = gazeController;
			_view = view;
			_typingController = typingController;
			_acquisitionProfile = acquisitionProfile;
			_focusManager = focusManager;

			// Field-like events call handlers in subscription order, so for the shared events the
			// view's HideImmediately runs before the gaze controller's Reset. ConfigureView also
			// gives the view its dependencies before any other wiring.
			ConfigureView();
			ConfigureGazeController();
			ConfigureAcquisitionProfile();
			ConfigureFocusManager();
		}

		public event EventHandler TargetWindowChanged;

		public void NotifyWindowChanged(IntPtr windowHandle, Boolean forceInvalidate)
		{
			JustTypeGazeAwareBehavior behavior = _view.VisualizedBehavior;
			// Window changes are matched by comparing the handle's string form with the visualized
			// interactor's WindowId; changes in other windows, or with no visualized behavior, are
			// ignored.
			if (behavior == null || behavior.Interactor.WindowId != windowHandle.ToString())
			{
				return;
			}

			// Unless the caller forces it, a position check that still passes keeps the view. With
			// no check set, any change in the owning window hides it and resets gaze.
			if (!forceInvalidate && behavior.IsPositionValidFunc != null && behavior.IsPositionValidFunc(behavior))
			{
				return;
			}

			TargetWindowChanged?.Invoke(this, EventArgs.Empty);
		}

		private void ConfigureView()
		{
			_view.InitDependencies(_focusManager, _gazeController);

			_gazeController.GazedBehaviorChanged += (_, __) => _view.UpdateVisibility();

			_typingController.IsTypingChanged += (_, __) => _view.UpdateVisibility();

			_acquisitionProfile.DismissKeyPressed += (_, __) => _view.HideImmediately();

			_focusManager.KeyboardFocusReceived += (_, __) => _view.HideImmediately();

			TargetWindowChanged += (_, __) => _view.HideImmediately();
			// SystemEvents is static, so these handlers are tied to the process-wide session and
			// power notifications.
			SystemEvents.SessionSwitch += (_, __) => _view.HideImmediately();
			SystemEvents.PowerModeChanged += (_, __) => _view.HideImmediately();
		}

		private void ConfigureGazeController()
		{
			_acquisitionProfile.DismissKeyPressed += (_, __) => _gazeController.Reset();
			_focusManager.KeyboardFocusReceived += (_, __) => _gazeController.Reset();
			TargetWindowChanged += (_, __) => _gazeController.Reset();
		}

		private void ConfigureAcquisitionProfile()
		{
			_view.VisualizationVisible += (_, __) => _acquisitionProfile.IsEnabled = true;
			_view.VisualizationInvisible += (_, __) => _acquisitionProfile.IsEnabled = false;
		}

		private void ConfigureFocusManager()
		{
			_focusManager.InitDependencies(_view);

			_view.VisualizationVisible += (_, __) => _focusManager.StartListenFocus();
			_view.VisualizationInvisible += (_, __) => _focusManager.StopListenFocus();

			// This runs inside IsButtonAcquired, so that call does not return false until focus
			// has been set or the wait has timed out.
			_acquisitionProfile.BeforeTriggerKeyPressed += (_, __) => _focusManager.SetFocusSynchronouslyWithTimeout();
		}
	}
}
