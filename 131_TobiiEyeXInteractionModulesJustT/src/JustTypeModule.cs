/*
 * Runnable module for the feature. While running, it registers itself as an input acquirer and
 * lets the typing controller follow keyboard input, and halting undoes both. Callers get a
 * JustTypeGazeAwareBehavior for each interactor through GetJustTypeBehavior, which also attaches
 * the behavior to the gaze controller, and they forward window changes to the core. Because
 * JustTypeCore is injected, its constructor has already wired the components together by the time
 * the module exists.
 */
using System;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Modules.JustType.Views;
using Tobii.Interaction;
using Tobii.Tech.NETCommon.Input;

namespace Tobii.EyeX.Interaction.Modules.JustType
{
	public class JustTypeModule : RunnableBase, IAcquireInput
	{
		private readonly JustTypeAcquisitionProfile _justTypeAcquisitionProfile;
		private readonly JustTypeGazeController _justTypeGazeController;
		private readonly AggregatedAcquisitionProfile _aggregatedAcquisitionProfile;
		private readonly JustTypeFocusManager _focusManager;
		private readonly JustTypeView _justTypeView;
		private readonly JustTypeCore _justTypeCore;
		private readonly TypingController _typingController;

		private Boolean _isEnabled;

		protected override String FeatureName => "Just type";

		internal JustTypeModule(
			JustTypeAcquisitionProfile justTypeAcquisitionProfile,
			JustTypeGazeController justTypeGazeController,
			AggregatedAcquisitionProfile aggregatedAcquisitionProfile,
			JustTypeFocusManager focusManager,
			JustTypeView justTypeView,
			JustTypeCore justTypeCore,
			TypingController typingController)
			: base(null)
		{
			_justTypeAcquisitionProfile = justTypeAcquisitionProfile;
			_justTypeGazeController = justTypeGazeController;
			_aggregatedAcquisitionProfile = aggregatedAcquisitionProfile;
			_focusManager = focusManager;
			_justTypeView = justTypeView;
			_justTypeCore = justTypeCore;
			_typingController = typingController;
		}

		protected override System.Threading.Tasks.Task OnRun()
		{
			_isEnabled = true;
			// The aggregated profile is given this module, and its GetAcquisitionProfile returns
			// the shared JustTypeAcquisitionProfile.
			_aggregatedAcquisitionProfile.AddAcquirer(this);
			_typingController.Enable();
			return System.Threading.Tasks.Task.CompletedTask;
		}

		protected override System.Threading.Tasks.Task OnHalt()
		{
			_isEnabled = false;
			_aggregatedAcquisitionProfile.RemoveAcquirer(this);
			_typingController.Disable();
			return System.Threading.Tasks.Task.CompletedTask;
		}

		public IInputAcquisitionProfile GetAcquisitionProfile()
		{
			return _justTypeAcquisitionProfile;
		}

		public JustTypeGazeAwareBehavior GetJustTypeBehavior(IInteractor interactor)
		{
			// Returns null before the first run and after a halt, so callers must handle null.
			// Behaviors created earlier stay attached to the gaze controller.
			if (!_isEnabled)
			{
				return null;
			}

			JustTypeGazeAwareBehavior gazeAwareBehavior = new JustTypeGazeAwareBehavior(interactor);

			// Attaching only adds a gaze handler; dwell tracking for this interactor starts when
			// the behavior first reports gaze.
			_justTypeGazeController.AttachToBehavior(gazeAwareBehavior);

			return gazeAwareBehavior;
		}

		public void NotifyWindowChanged(IntPtr windowHandle, Boolean forceInvalidate)
		{
			_justTypeCore.NotifyWindowChanged(windowHandle, forceInvalidate);
		}
	}
}
