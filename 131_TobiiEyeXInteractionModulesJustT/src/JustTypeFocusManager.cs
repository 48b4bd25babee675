/*
 * Moves keyboard focus to the interactor the view is showing and watches system focus changes to
 * learn when focus has arrived. The view's visibility switches listening on and off. While it is
 * on, focus landing on the desired element signals a wait handle and raises KeyboardFocusReceived,
 * while focus on a nearby text field raises only the event. SetFocusSynchronouslyWithTimeout
 * blocks its caller until that signal or a one-second timeout, then sleeps for the behavior's
 * extra delay. InitDependencies must run before either path, because both read the view.
 */
using System;
using System.Threading;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Input;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Modules.JustType.Views;

namespace Tobii.EyeX.Interaction.Modules.JustType
{
	internal class JustTypeFocusManager
	{
		private const Int32 SetFocusTimeOutMs = 1000;

		private readonly FocusChangesListener _focusChangesListener;
		private readonly IInputEmulationProvider _inputEmulationProvider;

		private readonly Object _enabledLock = new Object();
		/// <summary>
		/// A manual-reset event stays signaled until StartListenFocus resets it, so a focus arrival
		/// seen before WaitOne begins still releases the wait at once.
		/// </summary>
		private readonly ManualResetEvent _focusedReceivedEvent = new ManualResetEvent(false);

		private Boolean _enabled;
		private JustTypeView _view;

		public JustTypeFocusManager(FocusChangesListener focusChangesListener, IInputEmulationProvider inputEmulationProvider)
		{
			_focusChangesListener = focusChangesListener;
			_inputEmulationProvider = inputEmulationProvider;
		}

		public event EventHandler KeyboardFocusReceived;

		public Boolean IsSettingFocus { get; set; }

		public void InitDependencies(JustTypeView view)
		{
			_view = view;
		}

		public void StartListenFocus()
		{
			// The reset runs even when listening is already on, which clears any signal left from
			// an earlier focus.
			_focusedReceivedEvent.Reset();

			// The flag under the lock keeps the handler subscribed at most once, however often the
			// view becomes visible.
			lock (_enabledLock)
			{
				if (_enabled)
				{
					return;
				}

				_enabled = true;
				_focusChangesListener.FocusedElementChanged += FocusChangesListenerOnFocusedElementChanged;
			}
		}

		public void StopListenFocus()
		{
			lock (_enabledLock)
			{
				if (!_enabled)
				{
					return;
				}

				_enabled = false;
				_focusChangesListener.FocusedElementChanged -= FocusChangesListenerOnFocusedElementChanged;
			}
		}

		public void SetFocusSynchronouslyWithTimeout()
		{
			JustTypeGazeAwareBehavior behavior = _view.VisualizedBehavior;
			if (behavior == null)
			{
				return;
			}

			try
			{
				// The finally block clears IsSettingFocus even if the focus action throws.
				IsSettingFocus = true;
				if (behavior.SetFocusAction != null)
				{
					behavior.SetFocusAction();
				}
				else
				{
					DefaultSetFocusAction(behavior);
				}

				// The result of WaitOne is ignored, so a timeout carries on the same way as a
				// signal. For example, with AfterFocusDelayMs set to 50, the caller blocks for up
				// to 1050 ms plus the time the focus action takes.
				_focusedReceivedEvent.WaitOne(SetFocusTimeOutMs);
				if (behavior.AfterFocusDelayMs != 0)
				{
					Thread.Sleep(behavior.AfterFocusDelayMs);
				}
			}
			finally
			{
				IsSettingFocus = false;
			}
		}

		private void FocusChangesListenerOnFocusedElementChanged(object sender, FocusChangesListener.FocusChangedEventArgs focusChangedEventArgs)
		{
			JustTypeGazeAwareBehavior behavior = _view.VisualizedBehavior;
			if (behavior == null)
			{
				return;
			}

			// With no predicate set, any focus change counts as reaching the interactor.
			Boolean isFocusReceivedByInteractor =
					behavior.IsDesiredFocusReceiverFunc == null ||
					behavior.IsDesiredFocusReceiverFunc(focusChangedEventArgs.FocusedElement);

			if (isFocusReceivedByInteractor)
			{
				_focusedReceivedEvent.Set();
				KeyboardFocusReceived?.Invoke(this, EventArgs.Empty);
				return;
			}

			// This path does not signal the wait handle, so a pending
			// SetFocusSynchronouslyWithTimeout keeps waiting until its timeout.
			if (_view.IsTextFieldFocusedNear(behavior))
			{
				KeyboardFocusReceived?.Invoke(this, EventArgs.Empty);
				return;
			}
		}

		private void DefaultSetFocusAction(JustTypeGazeAwareBehavior justTypeGazeAwareBehavior)
		{
			// The default focus action is an emulated left click at the center of the interactor's
			// bounds.
			_inputEmulationProvider.Mouse.LeftClick(justTypeGazeAwareBehavior.Interactor.GetBounds().Center, true, true);
		}
	}
}
