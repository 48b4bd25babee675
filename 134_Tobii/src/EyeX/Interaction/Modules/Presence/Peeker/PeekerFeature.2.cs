/*
 * Drives the privacy blur that reacts to onlookers. Peeker stream data, session lock and end
 * events, keyboard and mouse activity and face identification status are all queued onto the
 * action queue, where they become requests to the blur state manager. The state manager then
 * raises events (blur, fast or smooth unblur, lock, unknown-face alert, snooze), and this class
 * turns them into calls on the blur manager, the monitor power controller and the snooze
 * machinery. OnRun attaches the event sources and starts the state manager, and OnHalt detaches
 * them. Snooze start and end only toggle the input-activity subscription and the delayed blur. A
 * set display-required flag empties the peeker list and postpones blurring, unless settings say to
 * ignore it.
 */
using System;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.ExperienceAppCommunication.Notifications;
using Tobii.EyeX.Interaction.Core.Extensions;
using Tobii.EyeX.Interaction.Core.Presence;
using Tobii.EyeX.Interaction.Core.Snooze;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.Interaction.Model;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Logging.Statistics;
using Tobii.Tech.NETCommon.Processes;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.TrackingDevice.API;
using Tobii.Tech.NETCommon.TrackingDevice.FaceId;
using Tobii.Tech.NETCommon.TrackingDevice.StreamHandling;
using PowerManagementNativeMethods = Tobii.Tech.NETCommon.Processes.PowerManagementNativeMethods;
using ISessionWatcher = Tobii.EyeX.Interaction.Core.PowerManagementNativeMethods.ISessionWatcher;

namespace Tobii.EyeX.Interaction.Modules.Presence.Peeker
{
	public class PeekerFeature : RunnableBase
	{
		private readonly IStreamManager _streamManager;
		private readonly IUserSettings _userSettings;
		private readonly ISessionWatcher _sessionWatcher;
		private readonly PowerManagementNativeMethods.IDisplayRequiredFlag _displayRequiredFlag;
		private readonly IContext _context;
		private readonly IMonitorPowerController _monitorPowerController;
		private readonly IFaceIdFeature _faceIdFeature;
		private readonly IHidStatusProvider _hidStatusProvider;
		private readonly IStatisticsRecorder _statisticsRecorder;
		private readonly INotificationLauncher _notificationLauncher;
		private readonly ITimerFactory _timerFactory;
		private readonly SettingsUpdateHandler _settingsUpdateHandler;
		private readonly PeekerStreamSettings _peekerStreamSettings;
		private readonly IPeekerBlurManager _peekerBlurManager;
		private readonly IPeekerSubscription _peekerSubscription;
		/// <summary>
		/// Holds a pending retry of BlurScreen while the display-required flag blocks blurring.
		/// Unblur, halt and snooze start each reset it, so a stale retry cannot blur again.
		/// </summary>
		private readonly ThrottledInvoker _delayedBlurInvoker;
		/// <summary>
		/// Serialises the blur and unblur sequences, so the window state, presence map flag and
		/// face id subscription change together.
		/// </summary>
		private readonly object _privacyWindowVisibleLock = new object();
		private readonly PrivacyBlurStateManager _blurStateManager;
		/// <summary>
		/// Time of the last blur, unblur, enable or disable event. NewBlurOrUnblurSession measures
		/// durations from it and moves it forward.
		/// </summary>
		private MonotonicTimestamp _lastBlurEvent;
		private readonly ITimeProvider _timeProvider;
		private MonotonicTimestamp _lastTickTimestamp;
		/// <summary>
		/// Cached Peeker.WhenPresent setting. It enables blurring whenever onlookers appear and
		/// suppresses the unknown-face alert.
		/// </summary>
		private bool _doBlurWhenPresent;
		private IFaceIdStateSubscription _faceIdStateSubscription;
		private bool _peekerPresenceMapEnabled;
		private bool _ignoreDisplayRequiredFlag;
		private bool _peekerPresenceMapActive;
		private bool _peekerNotificationShowing;
		/// <summary>
		/// Reason passed to the last BlurScreen that actually ran. GotoUnblur reads it to pick the
		/// unblur delay, then clears it to Unknown.
		/// </summary>
		private BlurStateChangedReason _latestGotoBlurReason;
		/// <summary>
		/// Every external callback funnels through this queue, so the state manager and the cached
		/// fields are only changed by queued actions.
		/// </summary>
		private readonly IActionQueue _actionQueue;

		protected override string FeatureName => "Peeker";

		public PeekerFeature(IStreamManager streamManager,
			IUserSettings userSettings,
			ISessionWatcher sessionWatcher,
			PowerManagementNativeMethods.IDisplayRequiredFlag displayRequiredFlag,
			IContext context,
			IMonitorPowerController monitorPowerController,
			IFaceIdFeature faceIdFeature,
			IHidStatusProvider hidStatusProvider,
			IStatisticsRecorder statisticsRecorder,
			INotificationLauncher notificationLauncher,
			IPeekerBlurManager peekerBlurManager,
			ITimerFactory timerFactory,
			IActionQueue actionQueue,
			ISnoozeHandler snoozeHandler,
			ITimeProvider timeProvider) : base(snoozeHandler)
		{
			_streamManager = streamManager;
			_userSettings = userSettings;
			_sessionWatcher = sessionWatcher;
			_displayRequiredFlag = displayRequiredFlag;
			_context = context;
			_monitorPowerController = monitorPowerController;
			_faceIdFeature = faceIdFeature;
			_hidStatusProvider = hidStatusProvider;
			_statisticsRecorder = statisticsRecorder;
			_notificationLauncher = notificationLauncher;
			_peekerBlurManager = peekerBlurManager;
			_timerFactory = timerFactory;
			_timeProvider = timeProvider;
			_actionQueue = actionQueue;
			// Starting from construction time means the first Tick waits one full
			// TimerTickInterval.
			_lastTickTimestamp = _timeProvider.Timestamp;

			_peekerStreamSettings = new PeekerStreamSettings();
			// The subscription exists for the object's whole lifetime; only its Data handler is
			// attached in OnRun and detached in OnHalt.
			_peekerSubscription = _streamManager.Subscribe(StreamType.Peeker, null, _peekerStreamSettings) as IPeekerSubscription;

			// UpdateSettings is the callback that refreshes the cached setting fields below.
			_settingsUpdateHandler = new SettingsUpdateHandler(userSettings, UpdateSettings);
			_delayedBlurInvoker = new ThrottledInvoker(timerFactory);

			_blurStateManager = new PrivacyBlurStateManager(userSettings.Security.BlurScreen,
				_faceIdFeature,
				_timerFactory,
				_actionQueue);
			// The state manager decides when to blur, unblur, lock or snooze; these handlers carry
			// out its decisions.
			_blurStateManager.Blur += Blur;
			_blurStateManager.FastUnBlur += FastUnBlur;
			_blurStateManager.SmoothUnBlur += SmoothUnBlur;
			_blurStateManager.LockSession += LockSession;
			_blurStateManager.DisplayUnknownFaceAlert += DisplayUnknownFaceAlert;
			_blurStateManager.SnoozeRequested += SnoozeRequested;
		}

		private bool ShouldDelayBlurring()
		{
			// True only when face identification is stopped, the flag is not ignored by settings,
			// and the display-required flag is set.
			return !_faceIdFeature.IsRunning
			       && !_ignoreDisplayRequiredFlag
			       && _displayRequiredFlag.IsSet;
		}

		private void UnblurScreen(bool animate, BlurStateChangedReason reason)
		{
			// Cancels any deferred blur first, so it cannot re-blur the screen after this unblur.
			_delayedBlurInvoker.Reset();

			lock (_privacyWindowVisibleLock)
			{
				this.LogInfo("Blur is going to be removed");

				UnsubscribeFromFaceId();

				var unblurOrderAccepted = _peekerBlurManager.TryPeekerUnblurScreen();
				if (!unblurOrderAccepted)
				{
					this.LogDebug("Screen was already un blurred");
				}

				if (_peekerPresenceMapActive)
				{
					_peekerBlurManager.SetPeekerPresenceMapOnOff(false);
					_statisticsRecorder.Record("peeker.presencemap.shown");
					_peekerPresenceMapActive = false;
				}

				// Records how long the blurred state lasted, because the clock was restarted when
				// the blur began.
				_statisticsRecorder.Record("peeker.blur.unactivated", NewBlurOrUnblurSession().TotalSeconds, reason);

				// Shown on every unblur while the persisted flag is still false; this method does
				// not set that flag.
				if (!_userSettings.PersistentSettings.UnBlurScreenToastShown)
				{
					_notificationLauncher.ShowNotification(NotificationType.UnBlurScreenEnabled);
					_statisticsRecorder.Record("peeker.blur.stop.notification.shown");
				}

				if (!_userSettings.Security.BlurScreen.FaceId.EnrollmentNeededToastShown)
				{
					var faceIdReadiness = _streamManager.GetCapability(StreamType.FaceId)
						?.StreamReadiness as IFaceIdStreamReadiness;

					// Unlike the toast above, the re-enrollment notice sets its flag, so it
					// appears at most once.
					if (faceIdReadiness != null && faceIdReadiness.ReEnrollmentNeeded)
					{
						_notificationLauncher.ShowNotification(NotificationType.ReEnrollmentNeeded);
						_userSettings.Security.BlurScreen.FaceId.EnrollmentNeededToastShown = true;
					}
				}
			}
		}

		private void UnsubscribeFromFaceId()
		{
			if (_faceIdStateSubscription == null)
			{
				return;
			}

			this.LogInfo("Unsubscribing from FaceId status notifications");
			_faceIdStateSubscription.Data -= OnFaceIdStatusChanged;
		}

		private void BlurScreen(BlurStateChangedReason reason)
		{
			// Acts only when the state manager is already in a blurred state, so a queued or
			// deferred call that arrives after an unblur does nothing.
			if (_blurStateManager.CurrentStateId != PrivacyBlurState.Blurred
				&& _blurStateManager.CurrentStateId != PrivacyBlurState.BlurredWithFaceId)
			{
				return;
			}

			if (ShouldDelayBlurring()
)			{
				this.LogInfo("Blur screen is aborted because of ES_DISPLAY_REQUIRED");
				_statisticsRecorder.Record("peeker.blur.aborted", EyeXInteractionStatisticsKeys.BlurFailureReason.DisplayRequiredFlagIsSet);
				_delayedBlurInvoker.Reset();
				// The retry runs after BlurScreenTimeout seconds through the action queue, keeping
				// it on the same path as other events. It re-checks the flag, so deferral repeats
				// for as long as the flag stays set and the state is still blurred.
				_delayedBlurInvoker.Trigger(
					() => _actionQueue.Add(() => BlurScreen(reason)),
					TimeSpan.FromSeconds(_userSettings.Security.BlurScreen.BlurScreenTimeout),
					TriggerMethod.Coalescing);
				return;
			}

			lock (_privacyWindowVisibleLock)
			{
				// Check if we still need to block the screen (e.g, user might have re-activated with the keyboard/mouse when we were waiting for blurring.)
				if (_hidStatusProvider.IsUserActive() && reason != BlurStateChangedReason.AutoBlurOnPeeker)
				{
					// Recent keyboard or mouse input sends the state back to Normal. A blur caused
					// by AutoBlurOnPeeker proceeds even while the user is active.
					_blurStateManager.GoToState(PrivacyBlurState.Normal, BlurStateChangedReason.HidInput);
					return;
				}

				var blurOrderAccepted = _peekerBlurManager.TryPeekerBlurScreen();
				if (!blurOrderAccepted)
				{
					// A refused blur is only recorded. The state manager and the fields below
					// still treat the screen as blurred.
					_statisticsRecorder.Record("peeker.blur.aborted", EyeXInteractionStatisticsKeys.BlurFailureReason.OwnerProcessIsInFullScreen);
				}

				_latestGotoBlurReason = reason;

				this.LogInfo("Going to be blurred");

				_statisticsRecorder.Record("peeker.blur.activated", NewBlurOrUnblurSession().TotalSeconds, reason);

				// The presence map and face id status updates are used only while face
				// identification runs. Their results come back through OnFaceIdStatusChanged and
				// drive recognition or lock decisions.
				if (_faceIdFeature.IsRunning)
				{

					if (_peekerPresenceMapEnabled)
					{
						this.LogInfo("Activating presence map");
						_peekerBlurManager.SetPeekerPresenceMapOnOff(true);
						_statisticsRecorder.Record("peeker.presencemap.shown");
						_peekerPresenceMapActive = true;
					}

					SubscribeToFaceId();
				}
			}
		}

		private void SubscribeToFaceId()
		{
			this.LogInfo("Subscribing to FaceId status notifications");

			// The subscription object is created once and kept. UnsubscribeFromFaceId only
			// detaches the handler, so later calls just reattach it.
			if (_faceIdStateSubscription == null)
			{
				_faceIdStateSubscription = _streamManager.Subscribe(StreamType.FaceId).AsFaceIdStateSubscription();
			}

			_faceIdStateSubscription.Data += OnFaceIdStatusChanged;
		}

		private void OnFaceIdStatusChanged(object sender, FaceIdStateData data)
		{
			// Null data is treated as NoEyes, the same as seeing no face.
			var status = data?.Status ?? FaceIdStatus.NoEyes;
			this.LogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (queuing)");

			// Queued so that face id callbacks reach the state manager in order with peeker and
			// session events.
			_actionQueue.Add(() =>
			{
				UpdateStateManagerWithFaceIdStatus(status);
			});
		}

		private void UpdateStateManagerWithFaceIdStatus(FaceIdStatus status)
		{
			this.LogInfo($"[{_blurStateManager.CurrentStateId}] on face id status changed {status} (execution)");

			// Ok counts as recognised, with GotoPresenceTimeout as the delay before returning to
			// presence. Unknown means an unrecognised face, and NoEyes maps to the state manager's
			// unknown status. Any other status is ignored.
			switch (status)
			{
				case FaceIdStatus.Ok:
					_blurStateManager.FaceIdStatusRecognized(TimeSpan.FromSeconds(_userSettings.Security.Peeker.GotoPresenceTimeout));
					break;
				case FaceIdStatus.Unknown:
					_blurStateManager.FaceIdStatusUnrecognized();
					break;
				case FaceIdStatus.NoEyes:
					_blurStateManager.FaceIdStatusUnknown();
					break;
			}
		}

		private TimeSpan NewBlurOrUnblurSession()
		{
			// Example: last event at 100 s, now 130 s; this returns 30 s and stores 130 s.
			var now = _timeProvider.Timestamp;
			var newBlurOrUnblurSession = now - _lastBlurEvent;
			_lastBlurEvent = now;
			return newBlurOrUnblurSession;
		}

		// Handle events coming from BlurStateManager.
		private void DisplayUnknownFaceAlert(object sender, EventArgs e)
		{
			// When blurring on every onlooker is enabled, the unknown-face alert is not shown.
			if (!_doBlurWhenPresent)
			{
				_peekerBlurManager.TryPeekerDisplayUnknownFaceAlert();
			}
		}

		private void LockSession(object sender, EventArgs e)
		{
			this.LogInfo("Windows is going to be locked");
			_statisticsRecorder.Record("security.lockwindows.activated", EyeXInteractionStatisticsKeys.LockOrigin.UnknownFace, 0);
			_monitorPowerController.LockWindows();
		}

		private void FastUnBlur(object sender, BlurStateChangedEventArgs e)
		{
			UnblurScreen(false, e.Reason);
		}

		private void SmoothUnBlur(object sender, BlurStateChangedEventArgs e)
		{
			UnblurScreen(true, e.Reason);
		}

		private void Blur(object sender, BlurStateChangedEventArgs e)
		{
			BlurScreen(e.Reason);
		}

		private void UpdateSettings(IUserSettings userSettings)
		{
			// Copies settings into fields that queued actions read. Timeout settings are in
			// seconds and the input check interval is in milliseconds.
			_doBlurWhenPresent = userSettings.Security.Peeker.WhenPresent;

			_hidStatusProvider.CheckInputInterval = TimeSpan.FromMilliseconds(userSettings.Presence.PresenceAggregator.CheckInputIntervalMs);
			_hidStatusProvider.InputPresentToAbsentTime = TimeSpan.FromSeconds(_userSettings.Security.BlurScreen.BlurScreenTimeout);

			_peekerPresenceMapEnabled = userSettings.Security.PeekerMap.Enabled;

			_peekerStreamSettings.ExitCollaborationStateTimeout(TimeSpan.FromSeconds(_userSettings.Security.Peeker.ExitCollaborationStateTimeout));
			_ignoreDisplayRequiredFlag = userSettings.Security.Peeker.IgnoreDisplayRequiredFlag;
		}

		private bool ShouldTick()
		{
			var now = _timeProvider.Timestamp;
			// Duration() makes the gap absolute. Example: with a 2 s interval and the last tick at
			// 10.0 s, a call at 11.5 s returns false; at 12.1 s it returns true and stores 12.1 s.
			if ((now - _lastTickTimestamp).Duration()
				< TimeSpan.FromSeconds(_userSettings.Security.Peeker.TimerTickInterval))
			{
				return false;
			}

			_lastTickTimestamp = now;
			return true;
		}

		private void Tick(PeekerData peekerData)
		{
			// The statistics and log lines fire only on transitions, not on every tick while
			// onlookers persist.
			if (peekerData.HasPeekers)
			{
				if (!_peekerNotificationShowing)
				{
					_statisticsRecorder.Record("peeker.notification.shown");
					this.LogInfo("Peeker detected notification shown.");
				}
				_peekerNotificationShowing = true;
			}
			else
			{
				if (_peekerNotificationShowing)
				{
					_statisticsRecorder.Record("peeker.notification.removed");
					this.LogInfo("Peeker not detected notification removed.");
				}
				_peekerNotificationShowing = false;
			}

			// While the display-required flag is honoured, the blur manager is ticked with an
			// empty onlooker list.
			var peekers = !_ignoreDisplayRequiredFlag && _displayRequiredFlag.IsSet
				? new FaceData[0]
				: peekerData.Peekers;
			_peekerBlurManager.Tick(peekers);
		}

		private void OnPeekerData(object sender, PeekerData peekerData)
		{
			_actionQueue.Add(() =>
			{
				// The tick is rate-limited separately and still runs when the early returns below
				// skip the blur decisions.
				if (ShouldTick())
				{
					Tick(peekerData);
				}

				if (!_ignoreDisplayRequiredFlag && _displayRequiredFlag.IsSet)
				{
					// Don't do anything else if ES_DISPLAY_REQUIRED is set (we are manually overriding this in Windows where we control video playback)
					return;
				}

				if (!peekerData.HasFaces)
				{
					// We don't have any faces to trigger blur/unblur. Just
					// continue and wait for the next data.
					return;
				}

				if (!peekerData.IsCollaborating)
				{
					// The checks run in priority order, and the first match wins: looking away
					// while an onlooker is present blurs after UserTurnedAwayTimeout; the face
					// switching to an onlooker blurs at once; then the automatic onlooker blur;
					// then presence unblurs.
					if (peekerData.UserLookedAwayButStillTracking && peekerData.HasPeekers)
					{
						GotoBlur(BlurStateChangedReason.UserLookedAwayButStillTracking, TimeSpan.FromSeconds(_userSettings.Security.Peeker.UserTurnedAwayTimeout));
						return;
					}
					if (peekerData.UserTurnedAroundAndFaceSwitchedToPeeker)
					{
						GotoBlur(BlurStateChangedReason.UserLookedAwayOnPeeker, TimeSpan.Zero);
						return;
					}

					if (_doBlurWhenPresent && peekerData.HasPeekers)
					{
						GotoBlur(BlurStateChangedReason.AutoBlurOnPeeker, TimeSpan.FromSeconds(_userSettings.Security.Peeker.PeekersDetectedTimeout));
						return;
					}
					if (peekerData.UserIsPresent)
					{
						GotoUnblur(BlurStateChangedReason.DetectedPresence);
						return;
					}
				}
				else
				{
					// While collaborating, onlookers never trigger a blur; only the user's
					// presence can unblur.
					if (peekerData.UserIsPresent)
					{
						GotoUnblur(BlurStateChangedReason.DetectedPresence);
					}
				}
			});
		}

		private void GotoUnblur(BlurStateChangedReason reason)
		{
			// An unblur after an onlooker-caused blur happens at once. Otherwise it waits
			// GotoPresenceTimeout seconds, e.g. 3 s if the setting is 3.
			var unBlurDelay = _latestGotoBlurReason == BlurStateChangedReason.UserLookedAwayOnPeeker || _latestGotoBlurReason == BlurStateChangedReason.AutoBlurOnPeeker
				? TimeSpan.Zero
				: TimeSpan.FromSeconds(_userSettings.Security.Peeker.GotoPresenceTimeout);
			_latestGotoBlurReason = BlurStateChangedReason.Unknown;
			_blurStateManager.PeekerUnBlur(reason, unBlurDelay);
		}

		private void GotoBlur(BlurStateChangedReason reason, TimeSpan blurTimeout)
		{
			_blurStateManager.PeekerBlur(reason, blurTimeout);
		}

		private void OnSessionLockedChanged(object sender, bool e)
		{
			_actionQueue.Add(() =>
			{
				// Reads the watcher's current lock state when the action runs, not the event
				// argument.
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

		private void OnSessionEnding(object sender, EventArgs e)
		{
			_actionQueue.Add(() =>
			{
				_blurStateManager.SessionEnded();
			});
		}

		protected override void OnHalt()
		{
			// Clearing the queue first drops pending actions, so none run against a halted state
			// manager.
			_actionQueue.Reset();

			_peekerBlurManager.SetPeekerDetectionOnOff(false);
			_peekerNotificationShowing = false;

			_delayedBlurInvoker.Reset();

			_hidStatusProvider.UserIsActiveChanged -= HidStatusProviderOnUserIsActiveChanged;

			// This needs to be before fast unblur
			_blurStateManager.Halt();

			// Records how long the last blur or unblur state lasted before the feature was
			// switched off.
			_statisticsRecorder.Record("peeker.blur.disabled", NewBlurOrUnblurSession().TotalSeconds);

			// Not blurring, don't subscribe to these
			_sessionWatcher.SessionIsLockedChanged -= OnSessionLockedChanged;
			_sessionWatcher.SessionEnding -= OnSessionEnding;
			_peekerSubscription.Data -= OnPeekerData;
		}
		protected override void OnRun()
		{
			// The queue must be ready before any subscription below can add actions to it.
			_actionQueue.Init();
			_peekerBlurManager.SetPeekerDetectionOnOff(true);

			if (!IsSnoozed)
			{
				SetupNonSnoozedDependencies();
			}

			_sessionWatcher.SessionEnding += OnSessionEnding;
			_sessionWatcher.SessionIsLockedChanged += OnSessionLockedChanged;

			_peekerSubscription.Data += OnPeekerData;

			// The state manager starts last, with the current lock and snooze state, once all
			// event sources are attached.
			_blurStateManager.Run(_sessionWatcher.SessionIsLocked, IsSnoozed);
		}

		private void HidStatusProviderOnUserIsActiveChanged(object sender, bool active)
		{
			// Only transitions to active are forwarded; going idle does not reach the state
			// manager.
			if (active)
			{
				_actionQueue.Add(() =>
				{
					_blurStateManager.HidInput();
				});
			}
		}

		private void SnoozeRequested(object sender, EventArgs e)
		{
			var snoozeClientInfo = new SnoozeClientInfo
			{
				SnoozeStartedStatisticsKey = "peeker.blur.snoozed",
				SnoozeTimeIncreasedStatisticsKey = "peeker.blur.snoozed.prolonged",
			};
			// The base class runs the snooze; OnSnoozeStarted and OnSnoozeEnded below then switch
			// the dependencies.
			RequestSnooze(snoozeClientInfo);
		}

		protected override void OnSnoozeStarted()
		{
			TearDownSnoozedDependencies();
		}

		protected override void OnSnoozeEnded()
		{
			// Restarts the state manager as not snoozed before input tracking resumes.
			_blurStateManager.Run(_sessionWatcher.SessionIsLocked, false);
			SetupNonSnoozedDependencies();
		}

		private void SetupNonSnoozedDependencies()
		{
			_hidStatusProvider.UserIsActiveChanged += HidStatusProviderOnUserIsActiveChanged;
			// Restarts the duration clock, so the next recorded blur duration counts from when
			// blurring became active.
			_lastBlurEvent = _timeProvider.Timestamp;
		}

		private void TearDownSnoozedDependencies()
		{
			_delayedBlurInvoker.Reset();

			// The peeker and session subscriptions stay attached while snoozed; only input
			// activity and the deferred blur stop.
			_hidStatusProvider.UserIsActiveChanged -= HidStatusProviderOnUserIsActiveChanged;
		}
	}
}
