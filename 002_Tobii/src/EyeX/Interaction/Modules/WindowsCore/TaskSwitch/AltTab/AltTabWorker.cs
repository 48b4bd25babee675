/*
 * Adapts the shared task-switch worker to the Alt+Tab switcher. It reads its timings and highlight
 * switch from the user's AltTab settings, caches each element's bounding rectangle, and registers
 * the ALT+Tab shortcut. Tentative focus is on for every interactor, and gaze-aware behaviour is
 * off for every one. While running, it listens for three-finger touchpad events, and their motion
 * suppresses gaze focus changes. Halting releases that subscription.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tobii.EyeX.Automation;
using Tobii.EyeX.Interaction.Core.Utils.Threading;
using Tobii.EyeX.Interaction.Core.WindowsEvents;
using Tobii.EyeX.Interaction.Foundation.Input.Mouse;
using Tobii.EyeX.Interaction.Foundation.InternalEvents;
using Tobii.EyeX.Interaction.Modules.WindowsCore.Common;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Tech.NETCommon.Input.BackparsingEngine;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Interaction.Modules.WindowsCore.TaskSwitch.AltTab
{
	internal class AltTabWorker : TaskSwitchWorker
	{
		private readonly IUserSettings _userSettings;
		private readonly IEventPublisher _eventPublisher;
		private readonly IStatisticsRecorder _statisticsRecorder;
		/// <summary>
		/// Built once in the constructor with only the bounding rectangle property, then handed to
		/// the base through CacheRequest.
		/// </summary>
		private readonly CacheRequest _cacheRequest;
		private IDisposable _touchpadMessageSubscription;
		public AltTabWorker(WinEventWatcher winEventWatcher,
            IInputEngine inputEngine,
			IUserSettings userSettings,
			IWindowsCoreHighlightDisplay display,
            IThreadDispatcherPool dispatcherPool,
            User32Facade user32,
            IThrottledInvoker resumeChangeFocusInvoker,
			IThrottledInvoker unsubscribeFromWinEventsInvoker,
			IMouseFactory mouseFactory,
            ICursorPositionManager cpm,
			IEventPublisher eventPublisher,
			IStatisticsRecorder statisticsRecorder) : base(winEventWatcher, inputEngine, display, dispatcherPool, user32, resumeChangeFocusInvoker, unsubscribeFromWinEventsInvoker, mouseFactory, cpm)
		{
			_userSettings = userSettings;
			_eventPublisher = eventPublisher;
			_statisticsRecorder = statisticsRecorder;
			_cacheRequest = new CacheRequest();
			_cacheRequest.Add(AutomationElementWrapper.BoundingRectangleProperty);
			InitShortcuts("ALT+Tab");
		}

		protected override bool IsWindowsHighlightEnabled => _userSettings.WindowsCore.AppSwitcher.AltTab.WindowsHighlightsEnabled;
		protected override int DelayBeforeStartInteractionTime => _userSettings.WindowsCore.AppSwitcher.AltTab.GazeStartDelayTime;
		protected override string FeatureName => "Alt tab worker";
		protected override CacheRequest CacheRequest => _cacheRequest;
		protected override bool HasCustomActivationBehavior => false;
		protected override int GazeAwareTimespan => _userSettings.WindowsCore.AppSwitcher.AltTab.DelayTime;
		protected override int ResumeChangeFocusTime => _userSettings.WindowsCore.AppSwitcher.AltTab.ResumeChangeFocusTime;

		/// <summary>
		/// The argument is not inspected, so no interactor gets gaze-aware behaviour, while
		/// tentative focus below applies to all.
		/// </summary>
		protected override bool HasGazeAwareBehavior(WindowsCoreInteractor taskSwitchInteractor)
		{
			return false;
		}

		/// <summary>
		/// Empty override, so this worker adds no highlight setup of its own.
		/// </summary>
		protected override void EnableHighlights()
        {       
        }

		protected override bool HasTentativeFocusBehavior(WindowsCoreInteractor taskSwitchInteractor)
		{
			return true;
		}

		protected override void OnActivateKeyTriggered()
		{
		}

		/// <summary>
		/// Finds the switcher element whose Id matches the focused interactor, focuses it, then
		/// invokes its first child button if that button supports the invoke pattern. It returns
		/// quietly when nothing is focused, no element matches, or no child button exists.
		/// </summary>
		protected override async void CloseTileAction()
		{
			if (FocusedInteractor == null)
			{
				return;
			}

			var matchingTaskSwitchInteractor = TaskSwitchElements.FirstOrDefault(c => c.Id == FocusedInteractor.Id);
			if (matchingTaskSwitchInteractor == null)
			{
				return;
			}

			// Errors from a process that has gone, an element that has vanished, or a COM failure
			// are swallowed, so they are not raised out of this async void method.
			try
			{
				matchingTaskSwitchInteractor.AutomationElement.SetFocus();

				// Only direct children of the tile are searched, and the first button found is
				// treated as the close button.
				var closeButton = matchingTaskSwitchInteractor.AutomationElement.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElementWrapper.ControlTypeProperty, ControlType.Button));

				if (closeButton == null)
				{
					return;
				}

				if (closeButton.TryGetCurrentPattern(InvokePattern.Pattern, out var pattern))
				{
					((InvokePattern)pattern).Invoke();
				}
			}
			catch (UnauthorizedAccessException)
			{
				// Ignore if windows has closed down the element's process
			}
			catch (ElementNotAvailableException)
			{
				// Ignore if element is not available.
			}
			catch (COMException)
			{
				// Ignore com exception.
			}

			await Task.Delay(100);
		}
		
		/// <summary>
		/// No separate activation trigger is supplied, which matches HasCustomActivationBehavior
		/// being false.
		/// </summary>
		protected override KeyInputTriggerBase InitActivationTrigger()
		{
			return null;
		}

		protected override void RecordStatistics()
		{
			_statisticsRecorder.Record("windowscore.alttab.selected");
		}
		
		protected override async Task OnRun()
		{
			// The base worker starts before the touchpad subscription is added. OnHalt mirrors
			// this by disposing the subscription only after the base has halted.
			await base.OnRun();
			
			_touchpadMessageSubscription = _eventPublisher.ObservableFor<TouchpadThreeFingerEvent>()
				.Subscribe(TouchpadGestureRecieved);
		}

		protected override async Task OnHalt()
		{
			await base.OnHalt();
			
			_touchpadMessageSubscription?.Dispose();
			// Clearing the field means a second OnHalt finds null and does not dispose the
			// subscription again.
			_touchpadMessageSubscription = null;
		}
		
		private void TouchpadGestureRecieved(TouchpadThreeFingerEvent args)
		{
			this.LogDebug($"TouchpadGestureRecieved: {args.Type}");
			// The touchpad publishes Motion (three-finger drag or click) and Activation (the gesture's end); only
			// Motion is handled, the end is logged.
			switch (args.Type)
			{
				case TouchpadThreeFingerEvent.EventType.Motion:
				{
					SupressGazeChangeFocus();
					break;
				}
			}
		}
	}
}
