/*
 * Runs the privacy blur by turning presence, keyboard/mouse activity, face-id and session lock
 * events into calls on a PrivacyBlurStateManager, then acting on the events that manager raises:
 * it blurs or unblurs the screen, locks Windows, shows an unknown-face alert or asks for a snooze.
 * Event handlers only log and add work to the action queue, so the state manager receives its
 * inputs in queue order. The current user settings and the number of screens decide which presence
 * stream to follow, and a settings or display change resubscribes. Snooze and halt remove the
 * subscriptions that run and snooze end add. Blur and unblur times feed duration statistics
 * through _lastBlurEvent.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Streams;
using Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur;
using Tobii.EyeX.Interaction.Modules.Presence.UserPresence;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Configuration.Presence;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.TemporaryCommon;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.FaceId;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
	/// <summary>
	/// Owns the blur state manager and connects it to the outside: inputs arrive from presence,
	/// input-activity, face-id and session events, and outputs go to the blur window manager,
	/// monitor power control, notifications and statistics.
	/// </summary>
	public class PrivacyFeature : RunnableBase
	{
		private readonly IUserSettings _userSettings;
		private readonly ISessionWatcher _sessionWatcher;
		private readonly IDisplayRequiredFlag _displayRequiredFlag;
		private readonly IPrivacyBlurManager _blurWindowsManager;
		private readonly IFaceIdFeature _faceIdFeature;
		private readonly IHidStatusProvider _hidStatusProvider;
		private readonly IMonitorPowerController _monitorPowerController;
		private readonly IStatisticsRecorder _statisticsRecorder;
		private readonly IStreamManager _streamManager;
		private readonly INotificationLauncher _notificationLauncher;
		private readonly ThrottledInvoker _delayedBlurInvoker;
		private readonly PrivacyBlurStateManager _blurStateManager;
		private readonly IPresenceHandler _presenceHandler;
		private readonly IAvailabilityControllerExtensionsWrapper _availabilityController;
		private readonly SettingsUpdateHandler _settingsUpdateHandler;
		/// <summary>
		/// Last presence value handled by a queued action. The inactivity handler reads it to tell
		/// whether an absence is already pending.
		/// </summary>
		private GenericPresence.GenericPresenceStatus _latestGenericPresenceState;
		private readonly object _privacyWindowVisibleLock = new object();
		private readonly object _statisticsLock = new object();
		private readonly ITimeProvider _timeProvider;
		private readonly IEyeTrackingScreenProvider _eyeTrackingScreenProvider;
		private readonly IActionQueue _actionQueue;
		/// <summary>
		/// Time of the last blur, unblur, run or snooze change. NewBlurOrUnblurSession measures
		/// from it and moves it forward.
		/// </summary>
		private MonotonicTimestamp _lastBlurEvent;
		/// <summary>
		/// True only while Highest mode is what switched dimming on. Dimming is switched off again
		/// only then, so a user who turned dimming on keeps it.
		/// </summary>
		private bool _autoEnableDimFeature;
		/// <summary>
		/// Set each time Absent or Maybe is handled. The inactivity handler uses it to count the
		/// part of the blur timeout that has already passed.
		/// </summary>
		private MonotonicTimestamp _lastAbsenceTimestamp;
		private IFaceIdStateSubscription _faceIdStateSubscription;
		private bool _ignoreDisplayRequiredFlag;

		/// <summary>
		/// Blur delay in seconds. The presence timeout applies when presence is available and the
		/// mode is Normal, or the mode is High with more than one screen. Every other case uses the
		/// plain blur timeout.
		/// </summary>
		private double BlurTimeout
		{
			get
			{
				if (_presenceHandler.IsPresenceAvailable
					&& (IsHighPrivacyMode(HighPrivacyModeSettings.HighPrivacyMode.Normal)
						|| (_eyeTrackingScreenProvider.Screens.Count() > 1 && IsHighPrivacyMode(HighPrivacyModeSettings.HighPrivacyMode.High))))
					return _userSettings.Security.BlurScreen.BlurScreenPresenceTimeout;
				else
					return _userSettings.Security.BlurScreen.BlurScreenTimeout;
			}
		}

		public PrivacyFeature(IUserSettings userSettings,
				ISessionWatcher sessionWatcher,
				IDisplayRequiredFlag displayRequiredFlag,
				IPrivacyBlurManager blurWindowsManager,
				IMonitorPowerController monitorPowerController,
				IFaceIdFeature faceIdFeature,
				IHidStatusProvider hidStatusProvider,
				IStatisticsRecorder statisticsRecorder,
				IStreamManager streamManager,
				IPresenceHandler presenceHandler,
				INotificationLauncher notificationLauncher,
				ITimerFactory timerFactory,
				IAvailabilityControllerExtensionsWrapper availabilityController,
				IEyeTrackingScreenProvider eyeTrackingScreenProvider,
				IActionQueue actionQueue,
				ISnoozeHandler snoozeHandler)
			: base(snoozeHandler)
		{
			_userSettings = userSettings;
			_sessionWatcher = sessionWatcher;
			_displayRequiredFlag = displayRequiredFlag;
			_blurWindowsManager = blurWindowsManager;
			_monitorPowerController = monitorPowerController;
			_faceIdFeature = faceIdFeature;
			_hidStatusProvider = hidStatusProvider;
			_statisticsRecorder = statisticsRecorder;
			_streamManager = streamManager;
			_notificationLauncher = notificationLauncher;
			_availabilityController = availabilityController;
			_eyeTrackingScreenProvider = eyeTrackingScreenProvider;
			_timeProvider = timerFactory.TimeProvider;
			_actionQueue = actionQueue;

			_presenceHandler = presenceHandler;
			// Holds a blur retry while the display-required flag blocks blurring. UnblurScreen and
			// OnHalt reset it.
			_delayedBlurInvoker = new ThrottledInvoker(timerFactory);

			// The state manager decides when to blur, unblur, lock or alert. This class only
			// carries out those decisions through the handlers subscribed below.
			_blurStateManager = new PrivacyBlurStateManager(_userSettings.Security.BlurScreen, _faceIdFeature, timerFactory, _actionQueue);
			_blurStateManager.Blur += Blur;
			_blurStateManager.FastUnBlur += FastUnBlur;
			_blurStateManager.SmoothUnBlur += SmoothUnBlur;
			_blurStateManager.LockSession += LockSession;
			_blurStateManager.DisplayUnknownFaceAlert += DisplayUnknownFaceAlert;
			_blurStateManager.SnoozeRequested += SnoozeRequested;
			_settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
		}

		protected override string FeatureName => "Privacy";

		protected override void OnRun()
		{
			// The queue is initialised before the state manager starts and before any handler
			// below can add work to it.
			_actionQueue.Init();
			_blurStateManager.Run(_sessionWatcher.SessionIsLocked, IsSnoozed);

			// While snoozed, settings, presence, input and display subscriptions are left off
			// until OnSnoozeEnded sets them up.
			if (!IsSnoozed)
			{
				SetupNonSnoozedDependencies();
			}

			// Session events are subscribed even while snoozed, so lock, unlock and logoff still
			// reach the state manager.
			_sessionWatcher.SessionEnding += OnSessionEnding;
			_sessionWatcher.SessionIsLockedChanged += OnSessionLockedChanged;
		}

		protected override void OnHalt()
		{
			_actionQueue.Reset();
			_userSettings.SettingsUpdated -= OnUserSettingsUpdated;
			_blurStateManager.Halt();
			// Records the time since the last blur or unblur as the length of the final session
			// before the feature stops.
			_statisticsRecorder.Record("security.blur.disabled", NewBlurOrUnblurSession().TotalSeconds);
			_eyeTrackingScreenProvider.DisplaySettingsChanged -= OnDisplaySettingsChanged;
			_hidStatusProvider.UserIsActiveChanged -= HidStatusProviderOnUserIsActiveChanged;
			_sessionWatcher.SessionIsLockedChanged -= OnSessionLockedChanged;
			_sessionWatcher.SessionEnding -= OnSessionEnding;
			UnsubscribeFromPresenceStreams();
			_delayedBlurInvoker.Reset();
		}

		private void UpdateSettings(IUserSettings userSettings)
		{
			_hidStatusProvider.CheckInputInterval = TimeSpan.FromMilliseconds(userSettings.Presence.PresenceAggregator.CheckInputIntervalMs);
			_ignoreDisplayRequiredFlag = userSettings.Security.BlurScreen.IgnoreDisplayRequiredFlag;
			// Sets the input-inactivity threshold to the blur timeout, so "user inactive" fires
			// after the same delay the blur uses.
			_hidStatusProvider.InputPresentToAbsentTime = TimeSpan.FromSeconds(BlurTimeout);

		}
		/// <summary>
		/// True only when the high privacy feature is available, its option is on and the stored
		/// mode number equals the enum value.
		/// </summary>
		private bool IsHighPrivacyMode(HighPrivacyModeSettings.HighPrivacyMode mode) => 
			(_availabilityController.IsEnabled<HighPrivacyModeSettings>()
				&& _userSettings.Security.BlurScreen.HighPrivacyMode.Enabled
				&& _userSettings.Security.BlurScreen.HighPrivacyMode.Mode == (int) mode);

		/// <summary>
		/// Highest mode with blur enabled forces dimming on. Leaving that state undoes only a dim
		/// this class switched on. SetupNonSnoozedDependencies also calls this directly with null
		/// arguments to apply the current settings.
		/// </summary>
		private void OnUserSettingsUpdated(object sender, SettingsUpdatedEventArgs settingsUpdatedEventArgs)
		{
			if (_userSettings.Security.BlurScreen.Enabled && IsHighPrivacyMode(HighPrivacyModeSettings.HighPrivacyMode.Highest))
			{
				if (!_userSettings.Presence.DimScreen.Enabled)
				{
					_userSettings.Presence.DimScreen.Enabled = true;
					_autoEnableDimFeature = true;
				}
			}
			else
			{
				if (_autoEnableDimFeature)
				{
					_userSettings.Presence.DimScreen.Enabled = false;
					_autoEnableDimFeature = false;
				}
			}

			// Removing both handlers before subscribing keeps each handler attached at most once,
			// even when this runs again for the same settings.
			UnsubscribeFromPresenceStreams();
			SubscribeToPresenceStreams();
		}

		private void OnDisplaySettingsChanged(object sender, EventArgs e)
		{
			UnsubscribeFromPresenceStreams();
			SubscribeToPresenceStreams();
		}

		/// <summary>
		/// Runs on the event's thread. It only logs and queues, and the state manager is updated
		/// when the queue runs the action.
		/// </summary>
		private void OnPresenceChanged(object sender, PresenceStatus presence)
		{
			WriteToLogInfo($"[{_blurStateManager.CurrentStateId}] Presence changed to {presence} (queuing)");

			_actionQueue.Add(() =>
			{
				UpdateStateManagerWithLatestGenericPresence(presence.ToGenericPresenceStatus());
			});
		}

		private void OnUserPresenceChanged(object sender, UserPresenceStatus userPresence)
		{
			WriteToLogInfo($"[{_blurStateManager.CurrentStateId}] UserPresence changed to {userPresence} (queuing)");
			_actionQueue.Add(() =>
			{
				UpdateStateManagerWithLatestGenericPresence(userPresence.ToGenericPresenceStatus());
			});
		}

		private void OnFaceIdStatusChanged(object sender, FaceIdStateData data)
		{
			// Null data is treated as Unknown, so the state manager still gets a face-id update.
			var status = data?.Status ?? FaceIdStatus.Unknown;
			WriteToLogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (queuing)");
			_actionQueue.Add(() =>
			{
				UpdateStateManagerWithFaceIdStatus(status);
			});
		}

		/// <summary>
		/// Renewed input is passed straight to the state manager. When input stops while presence
		/// is already Absent or Maybe, the absence is sent again with only the rest of the timeout.
		/// </summary>
		private void HidStatusProviderOnUserIsActiveChanged(object sender, bool active)
		{
			_actionQueue.Add(() =>
			{
				if (active)
				{
					_blurStateManager.HidInput();
				}
				else
				{
					//Absence has already be communicated
					if (_latestGenericPresenceState == GenericPresence.GenericPresenceStatus.Maybe || _latestGenericPresenceState == GenericPresence.GenericPresenceStatus.Absent)
					{
						// Example: with a 10 s timeout and absence seen 4 s ago, the delay is 6 s.
						// If absence was seen 12 s ago, the result is -2 s, which becomes zero.
						var absenceDuration = _timeProvider.Timestamp - _lastAbsenceTimestamp;
						var blurDelay = TimeSpan.FromSeconds(BlurTimeout) - absenceDuration;
						_blurStateManager.DetectedAbsence(blurDelay.TotalMilliseconds < 0 ? TimeSpan.FromSeconds(0) : blurDelay);
					}
				}
			});
		}

		[SuppressMessage("ReSharper", "SwitchStatementMissingSomeEnumCasesNoDefault")]
		private void UpdateStateManagerWithLatestGenericPresence(GenericPresence.GenericPresenceStatus userPresenceStatus)
		{
			// Error is stored but nothing is sent to the state manager.
			// UnsubscribeFromPresenceStreams uses Error to clear any pending absence, so the
			// inactivity handler stops resending it.
			_latestGenericPresenceState = userPresenceStatus;
			this.LogInfo($"[{_blurStateManager.CurrentStateId}] UserPresence changed to {_latestGenericPresenceState} (execution)");

			switch (_latestGenericPresenceState)
			{
				case GenericPresence.GenericPresenceStatus.Present:
				case GenericPresence.GenericPresenceStatus.PresenceAvailable:
					_blurStateManager.DetectedPresence();
					break;
				case GenericPresence.GenericPresenceStatus.Absent:
				case GenericPresence.GenericPresenceStatus.Maybe:
					// The timestamp is stored before the absence is sent, so a later inactivity
					// event can subtract the time already waited.
					_lastAbsenceTimestamp = _timeProvider.Timestamp;
					_blurStateManager.DetectedAbsence(TimeSpan.FromSeconds(BlurTimeout));
					break;
				case GenericPresence.GenericPresenceStatus.Error:
					break;
			}
		}

		private void UpdateStateManagerWithFaceIdStatus(FaceIdStatus status)
		{
			this.LogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (execution)");
			switch (status)
			{
				case FaceIdStatus.Recognized:
					// A recognised face is passed on with a zero delay.
					_blurStateManager.FaceIdStatusRecognized(TimeSpan.Zero);
					break;
				case FaceIdStatus.Unrecognized:
					_blurStateManager.FaceIdStatusUnrecognized();
					break;
				case FaceIdStatus.Unknown:
					_blurStateManager.FaceIdStatusUnknown();
					break;
			}
		}

		private void OnSessionLockedChanged(object sender, bool e)
		{
			_actionQueue.Add(() =>
			{
				// Reads the lock state when the queued action runs, not from the event argument,
				// so the state manager sees the latest value.
				if (_sessionWatcher.SessionIsLocked)
				{
					_blurStateManager.SessionLocked();
				}
				else
				{
					_blurStateManager.SessionUnlocked();
					_statisticsRecorder.Record("security.lockwindows.deactivated");
				}

			});
		}


		private void OnSessionEnding(object sender, EventArgs e) => _actionQueue.Add(() => _blurStateManager.SessionEnded());

		/// <summary>
		/// Runs when the state manager raises Blur. Blurring goes ahead only while the state is
		/// still Blurred or BlurredWithFaceId when this runs.
		/// </summary>
		private void BlurScreen()
		{
			if (_blurStateManager.CurrentStateId != PrivacyBlurState.Blurred
				&& _blurStateManager.CurrentStateId != PrivacyBlurState.BlurredWithFaceId)
			{
				return;
			}

			// When the display-required flag blocks blurring, the attempt is recorded as aborted
			// and one retry is scheduled after BlurTimeout. The reset first drops any earlier
			// pending retry.
			if (ShouldDelayBlurring())
			{
				this.LogInfo("Blur screen is aborted because of ES_DISPLAY_REQUIRED");

				_statisticsRecorder.Record(
					"security.blur.aborted",
					EyeXInteractionStatisticsKeys.BlurFailureReason.DisplayRequired);

				_delayedBlurInvoker.Reset();
				_delayedBlurInvoker.Trigger(BlurScreen, TimeSpan.FromSeconds(BlurTimeout));
				
				return;
			}

			lock (_privacyWindowVisibleLock)
			{
				// Input after the blur decision cancels it, and the state manager returns to
				// Normal instead of showing the blur.
				if (_hidStatusProvider.IsUserActive())
				{
					_blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
					return;
				}

				// A false result is recorded as a privacy window that is already visible, and face
				// id is not subscribed.
				if (!_blurWindowsManager.TryPrivacyBlurScreen())
				{
					_statisticsRecorder.Record(
						"security.blur.aborted", 
						EyeXInteractionStatisticsKeys.BlurFailureReason.PrivacyWindowAlreadyVisible);
					return;
				}

				this.LogInfo("Going to be blurred");
				_statisticsRecorder.Record(
					"security.blur.activated",
					NewBlurOrUnblurSession().TotalSeconds,
					_userSettings.Security.BlurScreen.HighPrivacyMode.Mode);

				// Face-id status is followed only while blurred. UnblurScreen detaches the handler
				// again.
				if (_faceIdFeature.IsRunning)
				{
					SubscribeToFaceId();
				}
			}
		}

		/// <summary>
		/// Attaches one presence handler. Normal mode uses Presence, Highest uses UserPresence,
		/// High depends on screens, and an unknown mode attaches none. Without high privacy,
		/// presence or blur enabled, the screen count decides.
		/// </summary>
		private void SubscribeToPresenceStreams()
		{
			this.LogInfo("PrivacyFeature Subscribing to generic presence");

			this.LogInfo($"Presence availability: {_presenceHandler.IsPresenceAvailable}");
			this.LogInfo($"Blur screen option: {_userSettings.Security.BlurScreen.Enabled}");
			this.LogInfo($"High privacy available: {_availabilityController.IsEnabled<HighPrivacyModeSettings>()}");
			this.LogInfo($"High privacy option: {_userSettings.Security.BlurScreen.HighPrivacyMode.Enabled}");
			this.LogInfo($"High privacy mode: {_userSettings.Security.BlurScreen.HighPrivacyMode.Mode}");

			// Check if high privacy is set. If not, default to normal implementation.
			if (_presenceHandler.IsPresenceAvailable
				&& _userSettings.Security.BlurScreen.Enabled
				&& _availabilityController.IsEnabled<HighPrivacyModeSettings>()
				&& _userSettings.Security.BlurScreen.HighPrivacyMode.Enabled)
			{
				switch (_userSettings.Security.BlurScreen.HighPrivacyMode.Mode)
				{
					case (int)HighPrivacyModeSettings.HighPrivacyMode.Normal:
						{
							this.LogInfo("High Privacy is Normal, subscribing to presence");
							_presenceHandler.Presence += OnPresenceChanged;
							break;
						}

					case (int)HighPrivacyModeSettings.HighPrivacyMode.High:
						{
							this.LogInfo("High Privacy is High");
							SubscribeToPresenceBasedOnScreen();
							break;
						}

					case (int)HighPrivacyModeSettings.HighPrivacyMode.Highest:
						{
							this.LogInfo("High Privacy is Highest, subscribing to user presence");
							_presenceHandler.UserPresence += OnUserPresenceChanged;
							break;
						}

					default:
						{
							this.LogError($"{nameof(PrivacyFeature)}: unidentified high privacy mode setting value '{_userSettings.Security.BlurScreen.HighPrivacyMode.Mode}'");
							break;
						}
				}
			}
			else
			{
				this.LogInfo("No high privacy");
				SubscribeToPresenceBasedOnScreen();
			}
		}

		private void SubscribeToPresenceBasedOnScreen()
		{
			// Example: two screens with presence available use Presence. One screen, or presence
			// unavailable, uses UserPresence.
			if (_eyeTrackingScreenProvider.Screens.Count() > 1 && _presenceHandler.IsPresenceAvailable)
			{
				this.LogInfo("Multiple monitors connected, subscribing to presence");
				_presenceHandler.Presence += OnPresenceChanged;
			}
			else
			{
				this.LogInfo("Single monitor connected or presence not available, subscribing to user presence");
				_presenceHandler.UserPresence += OnUserPresenceChanged;
			}
		}

		private void UnsubscribeFromPresenceStreams()
		{
			this.LogInfo("PrivacyFeature Unsubscribing from user presence");

			_presenceHandler.Presence -= OnPresenceChanged;
			_presenceHandler.UserPresence -= OnUserPresenceChanged;
			// Applied directly rather than queued, so the stored state is Error before any new
			// subscription delivers a value.
			UpdateStateManagerWithLatestGenericPresence(GenericPresence.GenericPresenceStatus.Error);
		}

		private void SubscribeToFaceId()
		{
			this.LogInfo("Subscribing to FaceId status notifications");
			// The stream subscription is created on first use and kept afterwards. Later calls
			// only attach the Data handler again.
			_faceIdStateSubscription = _faceIdStateSubscription ?? _streamManager.Subscribe(StreamType.FaceIdState).AsFaceIdStateSubscription();
			_faceIdStateSubscription.Data += OnFaceIdStatusChanged;
		}

		private void UnsubscribeFromFaceId()
		{
			if (_faceIdStateSubscription == null)
			{
				return;
			}

			WriteToLogInfo("Unsubscribing from FaceId status notifications");
			_faceIdStateSubscription.Data -= OnFaceIdStatusChanged;
		}

		/// <summary>
		/// Blurring is delayed only when face id is not running, the ignore setting is off and the
		/// display-required flag is set.
		/// </summary>
		private bool ShouldDelayBlurring() => !_faceIdFeature.IsRunning && !_ignoreDisplayRequiredFlag && _displayRequiredFlag.IsSet;

		private void UnblurScreen(bool animate, BlurStateChangedReason source)
		{
			// Any blur retry waiting on the display-required flag is dropped first, so it cannot
			// blur the screen again after this unblur.
			_delayedBlurInvoker.Reset();

			lock (_privacyWindowVisibleLock)
			{
				this.LogInfo("Blur is going to be removed");

				var result = _blurWindowsManager.TryPrivacyUnblurScreen(animate);

				// Face id is detached even when the unblur call fails, so status events stop once
				// an unblur is requested.
				UnsubscribeFromFaceId();

				if (!result)
				{
					return; 
				}

				_statisticsRecorder.Record(
					"security.blur.unactivated",
					NewBlurOrUnblurSession().TotalSeconds,
					source);

				// No toasts appear when the unblur comes from a session lock or session end.
				var showToastChangeReasons = 
							source != BlurStateChangedReason.SessionLocked &&
							source != BlurStateChangedReason.SessionEnded; 

				if (!_userSettings.PersistentSettings.UnBlurScreenToastShown & showToastChangeReasons)
				{
					_notificationLauncher.ShowNotification(NotificationType.UnblurMessage);
					_statisticsRecorder.Record("security.blur.stop.notification.shown");
				}

				if (!_userSettings.Security.BlurScreen.FaceId.EnrollmentNeededToastShown & showToastChangeReasons)
				{
					// The re-enrolment suggestion appears only if the face-id stream reports
					// re-enrolment is needed. The flag is then set so it is not shown again.
					if (_streamManager.GetCapability(StreamType.FaceIdState)?.StreamReadiness is IFaceIdStreamReadiness readiness
						&& readiness.ReEnrollmentNeeded)
					{
						_notificationLauncher.ShowNotification(NotificationType.FaceIdReEnrolmentSuggestion);
						_userSettings.Security.BlurScreen.FaceId.EnrollmentNeededToastShown = true;
					}
				}
			}
		}

		private void WriteToLogInfo(string message)
		{
			this.LogInfo($"{nameof(PrivacyFeature)} - {message}");
		}

		private void DisplayUnknownFaceAlert(object sender, EventArgs e)
		{
			// Shows the unknown-face alert when the state manager raises that event.
			_blurWindowsManager.TryPrivacyDisplayUnknownFaceAlert();
		}

		private void LockSession(object o, EventArgs eventArgs)
		{
			this.LogInfo("Windows is going to be locked");
			_statisticsRecorder.Record(
				"security.lockwindows.activated",
				EyeXInteractionStatisticsKeys.LockOrigin.PrivacyFeature,
				0);
			// Records the lock with the privacy feature as its origin, then asks monitor power
			// control to lock Windows.
			_monitorPowerController.LockWindows();
		}

		/// <summary>
		/// Both unblur handlers pass the reason from the state manager. Fast unblur runs without
		/// animation and smooth unblur with it.
		/// </summary>
		private void FastUnBlur(object sender, BlurStateChangedEventArgs e) => UnblurScreen(false, e.Reason);

		private void SmoothUnBlur(object sender, BlurStateChangedEventArgs e) => UnblurScreen(true, e.Reason);

		private void Blur(object sender, EventArgs e) => BlurScreen();

		/// <summary>
		/// Returns the time since the previous blur event and starts a new period from now.
		/// Example: blurred at 100 s and unblurred at 130 s gives 30 s, and the next period starts
		/// at 130 s.
		/// </summary>
		private TimeSpan NewBlurOrUnblurSession()
		{
			MonotonicTimestamp now = _timeProvider.Timestamp;
			var diff = now - _lastBlurEvent;
			_lastBlurEvent = now;
			return diff;
		}

		private void SnoozeRequested(object sender, EventArgs e)
		{
			// Snooze requests from the blur state manager are recorded under the blur statistics
			// keys for a new and a prolonged snooze.
			var snoozeClientInfo = new SnoozeClientInfo
			{
				SnoozeStartedStatisticsKey = "security.blur.snoozed",
				SnoozeTimeIncreasedStatisticsKey = "security.blur.snoozed.prolonged"
			};

			RequestSnooze(snoozeClientInfo);
		}

		protected override void OnSnoozeStarted()
		{
			// A snooze drops the settings, presence, input and display subscriptions. Session
			// events stay attached.
			TearDownSnoozedDependencies();
		}

		protected override void OnSnoozeEnded()
		{
			// Restarts the state manager as not snoozed with the current lock state, then restores
			// the subscriptions that the snooze removed.
			_blurStateManager.Run(_sessionWatcher.SessionIsLocked, false);
			SetupNonSnoozedDependencies();
		}

		private void SetupNonSnoozedDependencies()
		{
			_userSettings.SettingsUpdated += OnUserSettingsUpdated;
			// Applies the current settings at once, which also subscribes to the matching presence
			// stream.
			OnUserSettingsUpdated(this, null);
			_hidStatusProvider.UserIsActiveChanged += HidStatusProviderOnUserIsActiveChanged;
			_eyeTrackingScreenProvider.DisplaySettingsChanged += OnDisplaySettingsChanged;
			// Resets the duration base so the next blur statistic counts from here.
			_lastBlurEvent = _timeProvider.Timestamp;
		}

		private void TearDownSnoozedDependencies()
		{
			_userSettings.SettingsUpdated -= OnUserSettingsUpdated;
			UnsubscribeFromPresenceStreams();
			_hidStatusProvider.UserIsActiveChanged -= HidStatusProviderOnUserIsActiveChanged;
			_eyeTrackingScreenProvider.DisplaySettingsChanged -= OnDisplaySettingsChanged;
			// Moves the duration base to the snooze start, so time spent active before the snooze
			// is not added to the next blur statistic.
			_lastBlurEvent = _timeProvider.Timestamp;
		}
	}
}
