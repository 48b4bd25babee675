/*
 * Places an overlay window over the behavior the user is gazing at and shows or hides it.
 * UpdateVisibility reads the gazed behavior from the gaze controller and clears IsGazed when there
 * is none. If the user is not typing, TryShow runs gating checks, then on the dispatcher fills the
 * view model, moves the window over the interactor and shows it. Whether the window is shown is
 * tracked in _isWindowVisible. Showing requests real-time process priority, and hiding dismisses
 * that request and clears VisualizedBehavior. InitDependencies must run before UpdateVisibility,
 * which uses the focus manager and gaze controller without null checks.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Processes;
using Tobii.EyeX.Interaction.Core.Views;
using Tobii.EyeX.Interaction.Modules.JustType.ViewModels;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.EyeX.Interaction.UI.Common.Controls;
using Tobii.Tech.NETCommon.Displays;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Mathematics;
using Point = System.Windows.Point;
using Rectangle = Tobii.Tech.NETCommon.Mathematics.Rectangle;

namespace Tobii.EyeX.Interaction.Modules.JustType.Views
{
	internal partial class JustTypeView : NotCloseableOverlayWindow
	{
		private readonly JustTypeViewModel _viewModel;
		private readonly IProcessPriorityDispatcher _processPriorityDispatcher;
		private readonly FocusChangesListener _focusChangesListener;
		private readonly TypingController _typingController;
		private readonly IUserSettings _userSettings;

		private Rectangle _interactorRectangle;
		private bool _isWindowVisible;

		private JustTypeFocusManager _focusManager;
		private JustTypeGazeController _gazeController;

		public JustTypeView(JustTypeViewModel viewModel, IEyeTrackingScreenProvider eyeTrackingScreenProvider, IProcessPriorityDispatcher processPriorityDispatcher, FocusChangesListener focusChangesListener, TypingController typingController, IUserSettings userSettings) :
			base(eyeTrackingScreenProvider, false, true)
		{
			_viewModel = viewModel;
			_processPriorityDispatcher = processPriorityDispatcher;
			_focusChangesListener = focusChangesListener;
			_typingController = typingController;
			_userSettings = userSettings;
			// Set before InitializeComponent so the duration is already in the window's resources
			// when the markup loads.
			Resources["FadeOutDuration"] = new Duration(TimeSpan.FromMilliseconds(userSettings.JustType.FadeOutAnimationMs));
			InitializeComponent();
			DataContext = _viewModel;

			Loaded += (sender, args) => this.SetTopmostStatus();
		}

		public event EventHandler VisualizationVisible;

		public event EventHandler VisualizationInvisible;

		public JustTypeGazeAwareBehavior VisualizedBehavior { get; set; }

		public void InitDependencies(JustTypeFocusManager focusManager, JustTypeGazeController gazeController)
		{
			_focusManager = focusManager;
			_gazeController = gazeController;
		}

		/// <summary>
		/// While focus is being set, nothing changes. A missing gaze target clears IsGazed even
		/// during typing. While typing, an existing gaze target leaves the current state as it is.
		/// </summary>
		public void UpdateVisibility()
		{
			if (_focusManager.IsSettingFocus)
				return;

			var behaviorCandidate = _gazeController.GazedBehavior;
			if (behaviorCandidate == null)
			{
				_viewModel.IsGazed = false;
				return;
			}

			if (_typingController.IsTyping)
				return;

			TryShow(behaviorCandidate);
		}

		public void HideImmediately()
		{
			// Invoke with Send priority runs synchronously and ahead of queued work, so the window
			// is hidden before this call returns.
			Dispatcher.Invoke((Action)delegate { _viewModel.IsGazed = false; ChangeIsWindowVisible(false); }, DispatcherPriority.Send);
		}

		private void TryShow(JustTypeGazeAwareBehavior behavior)
		{
			// Both predicates are optional: a null function counts as allowed.
			if (behavior.CanShowVisualizationFunc != null && !behavior.CanShowVisualizationFunc(behavior))
				return;

			if (behavior.IsPositionValidFunc != null && !behavior.IsPositionValidFunc(behavior))
				return;

			if (IsTextFieldFocusedNear(behavior))
				return;

			Dispatcher.Invoke((Action)delegate
			{
				VisualizedBehavior = behavior;
				_viewModel.ShowBehavior(VisualizedBehavior);
				UpdatePosition(VisualizedBehavior.Interactor.GetBounds());
				MakeVisible();
			});
		}

		public bool IsTextFieldFocusedNear(JustTypeGazeAwareBehavior gazeAwareBehavior)
		{
			// A radius of 0 turns this check off.
			int pxRadius = _userSettings.JustType.DoNotShowIfFocusNearPx;
			if (pxRadius == 0)
				return false;

			try
			{
				var focused = AutomationElementWrapper.FocusedElementWrapper;
				if (focused == null || !focused.Current.IsKeyboardFocusable || !focused.Current.HasKeyboardFocus)
					return false;

				// Only focused elements that expose a text pattern count as text fields.
				if (!focused.TryGetPattern<TextPattern>(TextPattern.Pattern, false, out var _))
					return false;

				var rectangle = gazeAwareBehavior.Interactor.GetBounds();
				// Example: bounds at (100,100) sized 50x20 with a radius of 10 become (90,90)
				// sized 70x40.
				rectangle.Inflate(pxRadius, pxRadius);

				var fieldRectangle = focused.Current.BoundingRectangle;
				if (!rectangle.IntersectsWith((Rectangle)fieldRectangle))
					return false;

				this.LogDebug($"JustType: not showing because there is focused field close here {fieldRectangle}");
				return true;
			}
			catch
			{
				return false;
			}
		}

		private void UpdatePosition(Rectangle bounds)
		{
			var rect = CalculateDpiAwareRect((Rect)bounds);
			// An unchanged rectangle skips the four size and position assignments.
			if (_interactorRectangle == rect)
				return;

			_interactorRectangle = rect;
			Width = _interactorRectangle.Width;
			Height = _interactorRectangle.Height;
			Top = _interactorRectangle.Top;
			Left = _interactorRectangle.Left;
		}

		private void MakeVisible()
		{
			if (_isWindowVisible)
				return;

			// The window may already be shown without this flag being set; in that case the flag
			// is left unchanged.
			if (IsVisible)
				return;

			ChangeIsWindowVisible(true);
		}

		/// <summary>
		/// If gaze returned during the fade-out, the window stays up.
		/// </summary>
		private void FadeOut_OnCompleted(object sender, EventArgs e)
		{
			if (_viewModel.IsGazed)
				return;

			ChangeIsWindowVisible(false);
		}

		/// <summary>
		/// The state is stored first, and priority changes and events happen only on a real
		/// transition, so repeated calls are harmless.
		/// </summary>
		private void ChangeIsWindowVisible(bool isVisible)
		{
			var wasWindowVisible = _isWindowVisible;
			_isWindowVisible = isVisible;

			if (wasWindowVisible == _isWindowVisible)
				return;

			if (_isWindowVisible)
			{
				Show();
				_processPriorityDispatcher.RequestPriority(this, ProcessPriorityClass.RealTime);
			}
			else
			{
				Hide();
				_processPriorityDispatcher.DismissRequest(this);
				// Clearing this on hide means VisualizedBehavior is non-null only while the window
				// is shown.
				VisualizedBehavior = null;
			}

			if (_isWindowVisible)
				VisualizationVisible?.Invoke(this, EventArgs.Empty);
			else
				VisualizationInvisible?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Makes the bounds relative to the tracked screen before converting them. Example: a
		/// device left of 1920 and an interactor left of 2000 give 80 pixels, which are then turned
		/// into device-independent units.
		/// </summary>
		private Rectangle CalculateDpiAwareRect(Rect interactorBounds)
		{
			var trackedScreen = EyeTrackingScreenProvider.TrackedScreen();
			var trackedRect = new Rectangle(
				interactorBounds.Left - trackedScreen.DeviceBounds.Left,
				interactorBounds.Top - trackedScreen.DeviceBounds.Top,
				interactorBounds.Width,
				interactorBounds.Height);

			return trackedScreen.PixelToDiu(trackedRect).ToNewRectangle();
		}
	}
}
