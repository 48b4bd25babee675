/*
 * Closes the Action Center popup by injecting the Windows+A keyboard shortcut, and widens the area
 * in which gaze keeps the popup open. The base PopupDismissWorker decides when to close or keep
 * open, and this class supplies those actions and the area transform through its overrides. Only
 * the taskbar agent is handed to the base as an interacting window.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Core.Win32;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Core.Input.Mouse;
using Tobii.Tech.NETCommon.Input;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Interaction.Core.Gaze;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Taskbar;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.ActionCenter
{
	internal class ActionCenterDismissWorker : PopupDismissWorker
	{
		private readonly IUserSettings _userSettings;
		private readonly IInputEmulationProvider _inputProvider;
		private readonly IStatisticsRecorder _statisticsRecorder;

		/// <summary>
		/// The single taskbarAgent is wrapped in a one-element list for the base class; the
		/// throttled invokers and screen, gaze and cursor managers go straight to the base and are
		/// not kept here.
		/// </summary>
		public ActionCenterDismissWorker(IUserSettings userSettings, IWindowInfoManager windowInfoManager, IGazeManager gazeManager, IThrottledInvoker hasGazeInvoker, IThrottledInvoker closeInvoker, IThrottledInvoker keepOpenTimer, ICursorPositionManager cursorPositionManager, EyeTrackingScreenManager eyeTrackingScreenProvider, IInputEmulationProvider inputProvider, TaskbarAgent taskbarAgent,IStatisticsRecorder statisticsRecorder)
			: base(userSettings, windowInfoManager, gazeManager, hasGazeInvoker, closeInvoker, keepOpenTimer, eyeTrackingScreenProvider, cursorPositionManager, new List<WindowInteractorAgent> { taskbarAgent })
		{
			_userSettings = userSettings;
			_inputProvider = inputProvider;
			_statisticsRecorder = statisticsRecorder;
		}

		protected override void CloseAction()
		{
			try
			{
				// Both keys are pressed before either is released, so the system sees one
				// Windows+A chord rather than two separate key presses.
				_inputProvider.Keyboard.InjectKeyboardAction(VirtualKey.LeftWindow, ButtonState.Down);
				_inputProvider.Keyboard.InjectKeyboardAction(VirtualKey.A, ButtonState.Down);
				_inputProvider.Keyboard.InjectKeyboardAction(VirtualKey.LeftWindow, ButtonState.Up);
				_inputProvider.Keyboard.InjectKeyboardAction(VirtualKey.A, ButtonState.Up);
			}
			catch (Exception e)
			{
				// Injection failures are only logged, and the dismiss statistic below is still
				// recorded even when no keys were sent.
				this.LogError("Error when closing popup", e);
			}

			_statisticsRecorder.Record("windowscore.actioncenter.dismissed");
		}

		/// <summary>
		/// Keeping the popup open needs no action here, so the hook is left empty.
		/// </summary>
		protected override void KeepOpenAction() { }

		protected override Rectangle TransformDismissArea(Rectangle rect)
		{
			// The configured width and height amounts are passed to Inflate, and the result is
			// returned as the area used for the dismiss decision.
			rect.Inflate(_userSettings.WindowsCore.ActionCenter.Dismiss.InflateWidthAreaPx, _userSettings.WindowsCore.ActionCenter.Dismiss.InflateHeigthAreaPx);
			return rect;
		}
	}
}
