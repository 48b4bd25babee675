/*
 * Bridges an eye-tracking engine host and a separate interaction server into one client that
 * publishes gaze samples, screen and display geometry, user name, presence and device status as
 * events, and that switches region-based gaze interaction on and off. TryInitialize first builds
 * the host with its streams and state observers, then connects to the server, polling for up to
 * three seconds. If the connection succeeds, it wires settings, licensing and the region
 * interaction, which receives the observers built earlier. Server callbacks for active-client
 * changes, pause, mouse movement and keyboard typing drive IsEnabled and the override logic, which
 * caches and restores the region interaction's enabled flags. Licensing events block gaze points
 * and interaction while a license is requested. Dispose detaches handlers and releases observers
 * and streams before the host, then the server and licensing objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;
using Tobii.GazeSelection.Common;
using Tobii.GazeSelection.Common.DisplayAreaHandling;
using Tobii.GazeSelection.Common.EyeTracking;
using Tobii.GazeSelection.Common.Feedback;
using Tobii.GazeSelection.Common.LowLevelHooks;
using Tobii.GazeSelection.Common.SecureDesktop;
using Tobii.GazeSelection.Common.Settings;
using Tobii.Interaction;
using Tobii.Interaction.Client;
using Tobii.Interaction.Framework;
using Tobii.Interaction.Model;
using ZalreRia.EyeAssist.Client;
using ZalreRia.EyeAssist.Client.Calibration;
using ZalreRia.EyeAssist.Client.Interaction;
using ZalreRia.EyeAssist.Client.Server;
using ZalreRia.EyeAssist.Client.Settings;
using ZalreRia.EyeAssist.Common;
using ZalreRia.EyeAssist.Common.Licensing;
using ZalreRia.EyeAssist.Foundation.Configuration;
using ZalreRia.EyeAssist.RegionInteraction;
using ZalreRia.EyeAssist.RegionInteraction.Views.Feedback.Focus;
using ZalreRia.SharedComponents.DisplayAreaHandling;
using ZalreRia.SharedComponents.EventArgs;
using ZalreRia.SharedComponents.Extensions;
using ZalreRia.SharedComponents.Feedback;
using ZalreRia.SharedComponents.Licensing;
using ZalreRia.SharedComponents.Logging;
using ZalreRia.SharedComponents.Utilities;

namespace Tobii.GazeSelection.EyeAssistInteraction
{
	/// <summary>
	/// Members that touch the settings provider, licensing objects or the initialized region
	/// interaction assume TryInitialize has run and the server connection succeeded, because those
	/// objects are only set up on that path.
	/// </summary>
	public class EyeAssistClient : DisposableBase, IEyeTrackingEngineClient, IInteractionController, IRegionInteractionUiAccessPoint, IEyeTrackedScreenProvider, IActivationFeedbackProvider, IEyeTrackingDeviceStatusProvider
	{
		/// <summary>
		/// Upper bound, in milliseconds, for polling the server connection in InitializeEyeAssist;
		/// with the 250 ms sleep between polls this allows at most about thirteen checks.
		/// </summary>
		private const int ConnectionCheckWaitDuration = 3000;

		/// <summary>
		/// Supplied by the caller; CurrentFeedback reads the activation method from it, and it is
		/// handed to the settings mapping.
		/// </summary>
		private readonly ISettingsStore                _gazeSelectionSettingsStore;
		private readonly DisplayPlaneProvider          _calibrationPlaneProvider = new DisplayPlaneProvider();
		/// <summary>
		/// Never assigned, so it holds the default point (0, 0); RaiseGazeDataEvent sends it as the
		/// camera position of both eyes when real eye data is not used.
		/// </summary>
		private readonly Point                         _zeroPoint;
		private          Host                          _host;
		private          IRegionInteractionEntryPoint  _regionInteraction;
		private          IServerManager                _serverManager;
		private          ILowLevelHooksWrapper         _lowLevelHooksWrapper;
		private          ISecureDesktopWrapper         _secureDesktopWrapper;
		private          SettingsProvider              _settingsProvider;
		private          EyePositionStream             _eyePositionStream;
		private          GazePointDataStream           _gazePointDataStream;
		/// <summary>
		/// Latest eye-position sample, replaced by the eye-position stream handler and read by
		/// RaiseGazeDataEvent and the IsTracking properties; volatile so each read sees the most
		/// recently written reference.
		/// </summary>
		private volatile EyePositionData               _eyePositionData;
		private          EyeAssistServiceCallback      _serviceCallback;
		private          EngineStateObserver<Tobii.Tech.NETCommon.Mathematics.Size> _displaySizeObserver;
		private          EngineStateObserver<string>   _userProfileNameObserver;
		private          EngineStateObserver<Rectangle> _screenBoundsObserver;
		private          ILicensingManager             _licensingManager;
		/// <summary>
		/// Guards _isEasyCalibrationActive, which the calibration callbacks write and
		/// IsTopmostConfigurationActive reads.
		/// </summary>
		private readonly object                        _easyCalibrationRunningLock = new object();
		/// <summary>
		/// Starts true so gaze points flow until a license request clears it in
		/// LicensingStrategyOnLicenseRequested.
		/// </summary>
		private          bool                          _licensingValid             = true;
		private          GazeSelectionLicensingStrategy  _licensingStrategy;
		private          IDisplaySetupStateProvider   _displaySetupStateProvider;
		private          EyeXActiveConfigurationState _activeConfigurationState;
		/// <summary>
		/// Once CheckValidLicense sets this it never goes back to false, so
		/// OnCommunicationStateChanged stops resuming the license monitor after later reconnects.
		/// </summary>
		private          bool _hasDetectedValidLicense;
		private          bool _isMouseOverride;
		private          bool _isKeyboardTyping;
		/// <summary>
		/// Region-interaction flags to restore when a mouse or keyboard override ends. They are
		/// written when an override starts, and also by the IsRegionInteractionEnabled setter and
		/// UnblockInteraction, so a change requested during an override is applied once it ends.
		/// </summary>
		private          bool _isRegionInteractionEnabledBeforeOverride;
		private          bool _isAlwaysInteractiveEnabledBeforeOverride;
		private          bool _isEasyCalibrationActive;
		/// <summary>
		/// Starts true; the first SetGazeSelectionEnabled call during initialization either leaves
		/// it, or turns it off and raises ClientIsEnabledChanged.
		/// </summary>
		private          bool _isEnabled = true;
		private          ZalreRia.EyeAssist.Client.ILog _clientLog;
		private          EyeAssistToGazeSelectionSettingsMapping _eyeAssistToGazeSelectionSettingsMapping;
		/// <summary>
		/// Remembers whether this client held active-client status when Sleep ran, so Wake reclaims
		/// that status only in that case.
		/// </summary>
		private          bool _wasActiveClientBeforeSleep;
		private          bool _isInSleep;
		private          string                                                 _currentUserName;
		private          Dictionary<DwellFeedbackType, IFeedbackView>           _dwellFeedbackViews;
		private          ActiveConfigurationToolsStateObserver                  _activeConfigurationToolsStateObserver;
		private          EngineStateObserver<GazeTracking>                      _gazeTrackingObserver;
		private          EngineStateObserver<PropertyBag>                       _focusedInteractorObserver;
		private          EngineStateObserver<EyeTrackingDeviceStatus>           _eyeTrackerStatusObserver;
		private          EngineStateObserver<UserPresence>                      _userPresenceObserver;
		private          EngineStateObserver<string>                            _serialNumberObserver;
		private          EngineStateObserver<string>                            _modelObserver;
		private          EngineStateObserver<string>                            _platformTypeObserver;
		private          EngineStateObserver<string>                            _firmwareVersionObserver;

		public EyeAssistClient(ISettingsStore gazeSelectionSettingsStore)
		{
			// Starts from the primary screen and its pixel bounds; UpdateEyeTrackedScreen and
			// UpdateDisplaySize replace both once the engine observers report valid values.
			EyeTrackedScreen      = new ScreenWrapper(System.Windows.Forms.Screen.PrimaryScreen);
			DisplaySize           = new System.Windows.Size(EyeTrackedScreen.Bounds.Width, EyeTrackedScreen.Bounds.Height);
			_gazeSelectionSettingsStore = gazeSelectionSettingsStore;
		}

		public event EventHandler<RawGazeCoordinateEventArgs>              RawGazeData;
		public event EventHandler<ClientShutdownRequestedEventArgs>        ClientShutdownRequested;
		public event EventHandler<ClientIsEnabledChangedEventArgs>         ClientIsEnabledChanged;
		public event EventHandler<CurrentUserNameChangedEventArgs>         CurrentUserNameChanged;
		public event EventHandler<UserPresenceChangedEventArgs>            UserPresenceChanged;
		public event EventHandler                                          EyeTrackedScreenChanging;
		public event EventHandler<ScreenChangedEventArgs>                  EyeTrackedScreenChanged;
		public event EventHandler<DisplaySizeChangedEventArgs>             DisplaySizeChanged;
		public event EventHandler<GenericEventArgs<int>>                   ConsoleProcessIdChanged;
		public event EventHandler<EyeTrackerConnectedChangedEventArgs>     EyeTrackerConnectedChanged;

		public static bool IsEyeXAvailable
		{
			get
			{
				// Counts the engine as available when it is installed, whether or not it is
				// running: NotRunning and Running both pass, and every other availability value
				// fails.
				var availability = Tobii.EyeX.Client.Environment.GetEyeXAvailability();
				return availability == EyeXAvailability.NotRunning || availability == EyeXAvailability.Running;
			}
		}

		public static bool IsEyeAssistEngineAvailable => ServerUtilities.IsAvailable;
		public        bool IsTopmostConfigurationActive
		{
			get
			{
				// True while an easy calibration runs or while the active configuration state
				// reports a topmost configuration tool; a null configuration state counts as
				// false.
				lock (_easyCalibrationRunningLock)
				{
					return _isEasyCalibrationActive || _activeConfigurationState?.IsTopmostConfigurationActive == true;
				}
			}
		}

		public bool IsInitialized { get; private set; }

		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				// Assigning the same value again returns here, so neither the region interaction,
				// the server nor ClientIsEnabledChanged sees duplicates.
				if (_isEnabled == value)
				{
					return;
				}

				_isEnabled           = value;
				// Goes through the private setter, which defers the change while a mouse or
				// keyboard override is active.
				IsRegionInteractionEnabled = _isEnabled;

				// Enabling a client that does not hold active status asks the server to grant it;
				// disabling does not give the status back.
				if (_isEnabled && !IsActiveInteractionClient)
				{
					_serverManager.ClaimActiveClientStatus();
				}

				OnClientIsEnabledChanged(_isEnabled);
			}
		}

		public bool IsGlobalPauseActive
		{
			get => _settingsProvider.GlobalPause;
			set => _settingsProvider.GlobalPause = value;
		}

		/// <summary>
		/// False before the status observer exists and while the device reports DeviceNotConnected
		/// or Initializing; every other status counts as connected.
		/// </summary>
		public bool IsEyeTrackerConnected => _eyeTrackerStatusObserver != null && _eyeTrackerStatusObserver.CurrentValue.Value != EyeTrackingDeviceStatus.DeviceNotConnected && _eyeTrackerStatusObserver.CurrentValue.Value != EyeTrackingDeviceStatus.Initializing;
		public EyeControlInteractionMode EyeControlInteractionMode { get; set; }

		public ILowLevelHooksWrapper LowLevelHooksWrapper
		{
			get
			{
				// Built on the first read and reused afterwards, from the service callback held at
				// the moment of that first read.
				if (_lowLevelHooksWrapper == null)
				{
					_lowLevelHooksWrapper = new LowLevelHooks.EyeAssistHooksWrapper(_serviceCallback);
				}

				return _lowLevelHooksWrapper;
			}
		}

		public ISecureDesktopWrapper SecureDesktopWrapper
		{
			get
			{
				// Built once on first read from the service callback held at that moment, like
				// LowLevelHooksWrapper.
				if (_secureDesktopWrapper == null)
				{
					_secureDesktopWrapper = new SecureDesktop.EyeAssistSecureDesktopWrapper(_serviceCallback);
				}
				return _secureDesktopWrapper;
			}
		}

		public IScreen EyeTrackedScreen { get; private set; }
		public System.Windows.Size DisplaySize { get; private set; }
		public bool IsTrackingLeftEye  => _eyePositionData?.HasLeftEyePosition == true;
		public bool IsTrackingRightEye => _eyePositionData?.HasRightEyePosition == true;

		public IDisplayPlaneProvider CalibrationPlaneProvider => _calibrationPlaneProvider;

		public IDisplaySetupStateProvider DisplaySetupStateProvider => _displaySetupStateProvider;

		public string CurrentUserName => _currentUserName;

		public bool MinimizeControllerOnStartup => _settingsProvider.MinimizeControllerOnStartup;

		public IFeedbackView CurrentFeedback
		{
			get
			{
				// Null until InitializeEyeAssist has created the settings provider.
				if (_settingsProvider == null)
				{
					return null;
				}

				// Only the Dwell activation method has a feedback view; the dwell feedback type
				// from the server settings picks one of the three views registered in
				// InitializeFeedbackViews.
				var activationMethod = _gazeSelectionSettingsStore.GetValueOrDefault<GazeSelection.Common.Settings.ActivationMethod>(GazeSelectionSettings.ActivationMethod);
				return activationMethod == GazeSelection.Common.Settings.ActivationMethod.Dwell
					? _dwellFeedbackViews[_settingsProvider.DwellFeedbackType]
					: null;
			}
		}

		public bool IsRegionInteractionFeedbackShown          => _regionInteraction.HasActiveRegion;
		public bool IsTaskbarRestoreIconFocused { get; set; } = false;

		public Host Host => _host;

		public Window RegionInteractionFeedbackWindowParent
		{
			get
			{
				// Reaches the feedback window's owner only when the region interaction and its
				// window exist; otherwise the getter returns null and the setter does nothing.
				Window parentWindow = null;
				if (_regionInteraction?.FeedbackWindow != null)
				{
					parentWindow = _regionInteraction.FeedbackWindow.Owner;
				}

				return parentWindow;
			}
			set
			{
				if (_regionInteraction?.FeedbackWindow != null)
				{
					_regionInteraction.FeedbackWindow.Owner = value;
				}
			}
		}

		private bool IsActiveInteractionClient
		{
			// Mirrors the region interaction's active-client flag; it reads false, and the setter
			// does nothing, before the region interaction exists.
			get => _regionInteraction?.IsActiveInteractionClient == true;
			set
			{
				if (_regionInteraction != null)
				{
					_regionInteraction.IsActiveInteractionClient = value;
				}
			}
		}

		private bool IsRegionInteractionEnabled
		{
			set
			{
				// Setter only, used by IsEnabled so the region interaction follows the client's
				// enabled state.
				if (_regionInteraction == null)
				{
					return;
				}

				// The region interaction is changed only when the value differs and no mouse or
				// keyboard override is active; IsAlwaysInteractiveRegionEnabled is set to true in
				// both directions.
				if (_regionInteraction.IsEnabled != value && !_isMouseOverride && !_isKeyboardTyping)
				{
					_regionInteraction.IsEnabled = value;
					_regionInteraction.IsAlwaysInteractiveRegionEnabled = true;
				}
				// Recorded even when the change was deferred, so the end of an override restores
				// the last requested value. For example, disabling while the mouse moves leaves
				// the region off after the movement stops, instead of restoring the cached true.
				_isRegionInteractionEnabledBeforeOverride           = value;
				_isAlwaysInteractiveEnabledBeforeOverride = true;
			}
		}

		public bool TryInitialize()
		{
			// The host must exist first: InitializeEyeAssist sets the eye-position stream's
			// IsEnabled and hands the host and its observers to the region interaction.
			InitializeEyeX();
			var success = InitializeEyeAssist();

			// Subscribed, and IsInitialized set, even when the server connection failed, so only
			// the return value tells whether the server-side setup ran.
			SystemEvents.DisplaySettingsChanged += SystemEventsOnDisplaySettingsChanged;
			IsInitialized = true;
			return success;
		}
		
		public void Sleep()
		{
			// A second Sleep before Wake returns here, so the active-client flag saved by the
			// first call is kept.
			if (_isInSleep)
			{
				return;
			}

			_isInSleep                 = true;
			_wasActiveClientBeforeSleep = IsActiveInteractionClient;

			// Eye-position samples stop while asleep; Wake turns them back on only if the taskbar
			// track-status setting is on.
			if (_eyePositionStream != null)
			{
				_eyePositionStream.IsEnabled = false;
			}

			// Gives up active-client status on the server for the duration of the sleep.
			_serverManager.DisclaimActiveClientStatus();
		}

		public void Wake()
		{
			// Wake has no guard of its own. Calling it without a preceding Sleep still reapplies
			// the stream setting and rechecks licensing, but does not claim active status, because
			// the saved flag is false.
			_isInSleep        = false;

			if (_eyePositionStream != null)
			{
				_eyePositionStream.IsEnabled = _settingsProvider.WindowsControlShowTrackStatusInTaskbar;
			}

			if (_wasActiveClientBeforeSleep)
			{
				_serverManager.ClaimActiveClientStatus();
			}

			// Rechecks license conditions, the same call InitializeEyeAssist makes after
			// subscribing to the strategy's events; the saved flag is then cleared for the next
			// Sleep.
			_licensingStrategy.CheckConditions();
			_wasActiveClientBeforeSleep = false;
		}

		public void Calibrate()
		{
			// Does nothing before the host exists; otherwise asks the engine context to launch its
			// recalibration tool.
			_host?.Context.LaunchConfigurationTool(ConfigurationTool.Recalibrate, null);
		}

		public void BlockInteraction()
		{
			// Turns both region flags off without touching the restore flags. An override that
			// starts while blocked caches the blocked state and restores it when the override
			// ends.
			if (IsInitialized)
			{
				_regionInteraction.IsEnabled = false;
				_regionInteraction.IsAlwaysInteractiveRegionEnabled = false;
			}
		}

		public void UnblockInteraction()
		{
			if (IsInitialized)
			{
				// Leaves the region off while a mouse override is active, but records true so that
				// the end of the override re-enables it.
				if (!_isMouseOverride)
				{
					_regionInteraction.IsEnabled = true;
					_regionInteraction.IsAlwaysInteractiveRegionEnabled = true;
				}
				_isRegionInteractionEnabledBeforeOverride = true;
				_isAlwaysInteractiveEnabledBeforeOverride = true;
			}
		}

		protected override void Dispose(bool disposeManaged)
		{
			if (disposeManaged)
			{
				// Handlers are removed before each object is disposed, so those objects no longer
				// call into this client while it is torn down.
				SystemEvents.DisplaySettingsChanged -= SystemEventsOnDisplaySettingsChanged;

				if (_serviceCallback != null)
				{
					_serviceCallback.CalibrationStarted              -= OnEasyCalibrationStarted;
					_serviceCallback.CalibrationCompleted            -= OnEasyCalibrationCompleted;
					_serviceCallback.ActiveInteractionClientChanged -= OnActiveInteractionClientChanged;
					_serviceCallback.MouseOverrideActiveChanged     -= OnMouseOverrideActiveChanged;
					_serviceCallback.KeyboardOverrideActiveChanged  -= OnKeyboardOverrideActiveChanged;
					_serviceCallback.PauseStatusChanged             -= OnPauseStatusChanged;
					_serviceCallback.ClientShutdownRequested        -= ServiceCallbackOnShutdownRequested;
				}

				_regionInteraction?.Dispose();

				// The streams were created from the host and are only detached and dropped here;
				// the host itself is disposed after every observer and stream.
				if (_gazePointDataStream != null)
				{
					_gazePointDataStream.Next -= GazePointDataStreamOnNext;
					_gazePointDataStream = null;
				}

				if (_eyePositionStream != null)
				{
					_eyePositionStream.Next -= EyePositionStreamOnNext;
					_eyePositionStream = null;
				}

				if (_displaySizeObserver != null)
				{
					_displaySizeObserver.Changed -= DisplaySizeObserverOnChanged;
					_displaySizeObserver.Dispose();
				}

				if (_userProfileNameObserver != null)
				{
					_userProfileNameObserver.Changed -= UserProfileNameObserverOnChanged;
					_userProfileNameObserver.Dispose();
				}

				if (_screenBoundsObserver != null)
				{
					_screenBoundsObserver.Changed -= ScreenBoundsObserverOnChanged;
					_screenBoundsObserver.Dispose();
				}

				_displaySetupStateProvider?.Dispose();

				_activeConfigurationState?.Dispose();
				_gazeTrackingObserver?.Dispose();

				if (_focusedInteractorObserver != null)
				{
					_focusedInteractorObserver.Dispose();
					_focusedInteractorObserver = null;
				}

				if (_eyeTrackerStatusObserver != null)
				{
					_eyeTrackerStatusObserver.Changed -= EyeTrackerStatusObserverOnChanged;
					_eyeTrackerStatusObserver.Dispose();
				}

				_activeConfigurationToolsStateObserver?.Dispose();

				if (_userPresenceObserver != null)
				{
					_userPresenceObserver.Changed -= UserPresenceObserverOnChanged;
					_userPresenceObserver.Dispose();
				}

				_serialNumberObserver?.Dispose();
				_modelObserver?.Dispose();
				_platformTypeObserver?.Dispose();
				_firmwareVersionObserver?.Dispose();

				// The host goes last among engine objects. The logged warning says its shutdown
				// fails while observers, streams or other engine objects are still alive. The
				// exception is swallowed, so the server and licensing objects are still released.
				if (_host != null)
				{
					try
					{
						_host.Dispose();
					}
					catch (InteractionApiException e)
					{
						Log.Warn("If EyeX fails to shutdown the context then it means that some objects within are still alive and EyeX will tell you that with an ObjectLeakage message. Make sure you unhook and dispose all observers for EyeX (streams, paths etc) and dispose EyeX last.", e);
					}
				}

				// The server connection is released after the host, and the licensing manager
				// built on it is released after the strategy.
				if (_serverManager != null)
				{
					_serverManager.CommunicationStateChanged -= OnCommunicationStateChanged;
					_serverManager.Dispose();
					_serverManager = null;
				}

				if (_licensingStrategy != null)
				{
					_licensingStrategy.LicenseRequested -= LicensingStrategyOnLicenseRequested;
					_licensingStrategy.ShutdownRequested -= LicensingStrategyOnShutdownRequested;
					_licensingStrategy.LicensingWindowClosed -= LicensingStrategyOnLicensingWindowClosed;
					_licensingStrategy.LicensingWindowShown -= LicensingStrategyOnLicensingWindowShown;
					_licensingStrategy.Dispose();
				}

				if (_licensingManager != null)
				{
					_licensingManager.Dispose();
					_licensingManager = null;
				}
				_secureDesktopWrapper?.Dispose();
			}
		}

		private static EyeValidity ConvertToEyeValidity(bool hasEyePosition)
		{
			// Only two outcomes: a reported position counts as valid, and a missing one as
			// unknown.
			if (!hasEyePosition) //might want to have support for different validity-status in the future
			{
				return EyeValidity.ValidityUnknown;
			}
			return EyeValidity.ValidityValid;
		}

		private bool InitializeEyeAssist()
		{
			// Created before the connection wait, but initialized only after the server has
			// connected.
			_regionInteraction = new EntryPoint();

			_clientLog = new ZalreRia.EyeAssist.Common.ClientLog();

			_serviceCallback = new EyeAssistServiceCallback();
			// Handlers are attached before the server manager receives the callback object, so
			// they are in place for the first callback it delivers.
			_serviceCallback.ActiveInteractionClientChanged += OnActiveInteractionClientChanged;
			_serviceCallback.MouseOverrideActiveChanged     += OnMouseOverrideActiveChanged;
			_serviceCallback.KeyboardOverrideActiveChanged  += OnKeyboardOverrideActiveChanged;
			_serviceCallback.PauseStatusChanged             += OnPauseStatusChanged;
			_serviceCallback.ClientShutdownRequested        += ServiceCallbackOnShutdownRequested;
			_serviceCallback.CalibrationStarted             += OnEasyCalibrationStarted;
			_serviceCallback.CalibrationCompleted           += OnEasyCalibrationCompleted;

			_serverManager = new ServerManager(_clientLog, InteractionClient.FramePlotter.ToString(), _serviceCallback);
			_serverManager.CommunicationStateChanged += OnCommunicationStateChanged;

			bool isConnected        = false;
			var  waitUntilThisTime = TimeSpan.FromMilliseconds(ConnectionCheckWaitDuration);
			var  waitStartTime     = DateTime.UtcNow;
			// Polls every 250 ms until connected or until three seconds have passed: the condition
			// now − 3 s ≤ start is the same as now ≤ start + 3 s. A connection made at 600 ms is
			// seen at the poll after the 750 ms mark.
			while (DateTime.UtcNow.Subtract(waitUntilThisTime) <= waitStartTime)
			{
				if (_serverManager.IsConnected)
				{
					isConnected = true;
					break;
				}
				Thread.Sleep(250);
			}

			if (!isConnected)
			{
				// Without a connection nothing below runs: settings, licensing, region-interaction
				// initialization and feedback views stay unset, while the host and the region
				// interaction object remain.
				return false;
			}

			_settingsProvider = new SettingsProvider(_serverManager);
			// Forwards later changes, and raises the current id once straight away so subscribers
			// get a starting value.
			_settingsProvider.ConsoleProcessIdChanged          += (sender, args) => ConsoleProcessIdChanged.Raise(this, new GenericEventArgs<int>(args.NewValue));
			ConsoleProcessIdChanged.Raise(this, new GenericEventArgs<int>(_settingsProvider.ConsoleProcessId));

			// Ties the eye-position stream to the taskbar track-status setting; this relies on the
			// stream created in InitializeEyeX.
			_settingsProvider.WindowsControlShowTrackStatusInTaskbarChanged += (sender, args) =>
			{
				_eyePositionStream.IsEnabled = args.NewValue;
			};
			_eyePositionStream.IsEnabled = _settingsProvider.WindowsControlShowTrackStatusInTaskbar;

			_eyeAssistToGazeSelectionSettingsMapping = new EyeAssistToGazeSelectionSettingsMapping(_settingsProvider, _gazeSelectionSettingsStore);
			_eyeAssistToGazeSelectionSettingsMapping.InitializeSettingsMapping();

			_licensingManager = new LicensingManager(_serverManager);
			_licensingStrategy = new GazeSelectionLicensingStrategy(_licensingManager, _serverManager);
			// The licensing handlers are attached before CheckConditions, so they are in place for
			// the first check.
			_licensingStrategy.LicenseRequested += LicensingStrategyOnLicenseRequested;
			_licensingStrategy.ShutdownRequested += LicensingStrategyOnShutdownRequested;
			_licensingStrategy.LicensingWindowClosed += LicensingStrategyOnLicensingWindowClosed;
			_licensingStrategy.LicensingWindowShown += LicensingStrategyOnLicensingWindowShown;

			_licensingStrategy.CheckConditions();

			// Initialized after the server connection, settings and licensing exist; it takes the
			// host, the settings, the service callback and the engine observers created in
			// InitializeEyeX.
			_regionInteraction.Initialize(_host,
			                              _settingsProvider,
			                              null,
			                              _screenBoundsObserver,
			                              _displaySizeObserver,
			                              _gazeTrackingObserver,
			                              _focusedInteractorObserver,
			                              _eyeTrackerStatusObserver,
			                              _serialNumberObserver,
			                              _modelObserver,
			                              _platformTypeObserver,
			                              _firmwareVersionObserver,
			                              _serviceCallback,
			                              "GazeSelectionFeedbackWindow");

			// Gaze selection starts enabled only if the server already lists this client as active
			// and the global pause is off; otherwise IsEnabled drops from its initial true and
			// ClientIsEnabledChanged is raised.
			bool enableGazeSelection = IsActiveInteractionClient && !_settingsProvider.GlobalPause;
			SetGazeSelectionEnabled(enableGazeSelection);

			// Built after the settings provider exists, because two of the views take it; until
			// then CurrentFeedback has no dictionary to look up.
			InitializeFeedbackViews();

			return true;
		}

		private void OnCommunicationStateChanged(object sender, CommunicationStateChangedEventArgs args)
		{
			// The license monitor runs while connected and no valid license has been seen; any
			// disconnect pauses it.
			if (args.IsConnected)
			{
				if (!_hasDetectedValidLicense)
				{
					_licensingManager?.ResumeMonitor();
				}

				return;
			}

			_licensingManager?.PauseMonitor();
		}

		private void LicensingStrategyOnLicensingWindowShown(object sender, EventArgs eventArgs)
		{
			BlockInteraction();
		}

		private void LicensingStrategyOnLicensingWindowClosed(object sender, EventArgs eventArgs)
		{
			CheckValidLicense();

			UnblockInteraction();
		}

		private void LicensingStrategyOnShutdownRequested(object sender, EventArgs eventArgs)
		{
			ClientShutdownRequested.Raise(this, new ClientShutdownRequestedEventArgs());
		}

		private void LicensingStrategyOnLicenseRequested(object sender, LicenseRequestedEventArgs args)
		{
			// A pending request stops gaze points in GazePointDataStreamOnNext until a later event
			// reports that no license is requested.
			_licensingValid = !args.RequestLicense;

			if (args.RequestLicense)
			{
				_licensingStrategy.ShowLicensingWindow(true);
			}
			else
			{
				// When no license is requested, a passing WindowsControlLicensePassCondition is
				// recorded before the window is hidden.
				CheckValidLicense();

				_licensingStrategy.HideLicensingWindow();
			}
		}

		private void CheckValidLicense()
		{
			// Only an IsPass of exactly true counts; anything else leaves the flag and the monitor
			// as they are.
			var licensePass = _licensingStrategy.WindowsControlLicensePassCondition.IsPass;
			if (licensePass == true)
			{
				_hasDetectedValidLicense = true;
				_licensingManager?.PauseMonitor();
			}
		}

		private void InitializeEyeX()
		{
			// All streams and observers come from this host, and several are later passed to the
			// region interaction, so this must run before InitializeEyeAssist.
			_host = new Host();

			_displaySizeObserver = _host.States.CreateDisplaySizeObserver();
			_displaySizeObserver.Changed += DisplaySizeObserverOnChanged;

			_screenBoundsObserver = _host.States.CreateScreenBoundsObserver();
			_screenBoundsObserver.Changed += ScreenBoundsObserverOnChanged;

			// The eye-position stream feeds _eyePositionData and the NaN gaze fallback, while the
			// gaze-point stream supplies the actual coordinates, lightly filtered.
			_eyePositionStream = _host.Streams.CreateEyePositionStream(true);
			_eyePositionStream.Next             += EyePositionStreamOnNext;

			_gazePointDataStream = _host.Streams.CreateGazePointDataStream(GazePointDataMode.LightlyFiltered, true);
			_gazePointDataStream.Next += GazePointDataStreamOnNext;

			_userProfileNameObserver = _host.States.CreateUserProfileNameObserver();
			_userProfileNameObserver.Changed += UserProfileNameObserverOnChanged;

			_userPresenceObserver = _host.States.CreateUserPresenceObserver();
			_userPresenceObserver.Changed += UserPresenceObserverOnChanged;

			_eyeTrackerStatusObserver = _host.States.CreateEyeTrackingDeviceStatusObserver();
			_eyeTrackerStatusObserver.Changed += EyeTrackerStatusObserverOnChanged;

			_gazeTrackingObserver       = _host.States.CreateGazeTrackingObserver();
			// Observed by state path; these observers get no handlers here and are only passed to
			// the region interaction.
			_focusedInteractorObserver  = _host.States.CreateStateObserver<PropertyBag>("signal.focusedInteractor.focusedInteractor");
			_serialNumberObserver       = _host.States.CreateStateObserver<string>("eyeTracking.info.serialnumber");
			_modelObserver              = _host.States.CreateStateObserver<string>("eyeTracking.info.modelname");
			_platformTypeObserver       = _host.States.CreateStateObserver<string>("eyeTracking.info.platformType");
			_firmwareVersionObserver    = _host.States.CreateStateObserver<string>("eyeTracking.info.firmwareversion");

			// One configuration-tools observer is shared by the display setup state provider and
			// the active configuration state.
			_activeConfigurationToolsStateObserver = new ActiveConfigurationToolsStateObserver(_host.Context);
			_displaySetupStateProvider = new Display.DisplaySetupStateProvider(_activeConfigurationToolsStateObserver);
			_activeConfigurationState = new EyeXActiveConfigurationState(_activeConfigurationToolsStateObserver);

			// Fetches the current profile name on a pool thread, so it is known without waiting
			// for an observer change.
			InitializeCurrentUserNameAsync();
		}
		
		private void EyePositionStreamOnNext(object sender, StreamData<EyePositionData> streamData)
		{
			// A null sample keeps the previous _eyePositionData and is treated as having no eye.
			var eyePositionIsValid = false;
			if (streamData.Data != null)
			{
				_eyePositionData = streamData.Data;
				eyePositionIsValid = streamData.Data.HasLeftEyePosition || streamData.Data.HasRightEyePosition;
			}

			// With no eye found, a disabled client or no gaze stream, subscribers receive a gaze
			// point of (NaN, NaN) instead of a coordinate.
			if (_gazePointDataStream == null || !IsEnabled || !eyePositionIsValid)
			{
				RaiseGazeDataEvent(sender, new Point(double.NaN, double.NaN));
			}
		}

		private void GazePointDataStreamOnNext(object sender, StreamData<GazePointData> streamData)
		{
			// Drops points while the client is disabled, when there is no data, or while a license
			// is requested.
			if (!IsEnabled || streamData.Data == null || !_licensingValid)
			{
				return;
			}

			RaiseGazeDataEvent(sender, new Point(streamData.Data.X, streamData.Data.Y));
		}

		private void RaiseGazeDataEvent(object sender, Point gazePointData)
		{
			// Copied to a local once, so every field below comes from the same sample even if the
			// stream replaces it meanwhile.
			var edp       = _eyePositionData;
			var eventArgs = new RawGazeCoordinateEventArgs
			                {
				                GazePointData = gazePointData,
			                };

			// Real eye data is used only when the taskbar track-status setting is on, the same
			// setting that enables the eye-position stream. Otherwise fixed values are sent: both
			// eyes at (0, 0), a distance of 650 and valid.
			if (edp != null && _settingsProvider != null && _settingsProvider.WindowsControlShowTrackStatusInTaskbar)
			{
				eventArgs.CameraLeftEye     = new Point(edp.LeftEyeNormalized.X, edp.LeftEyeNormalized.Y);
				eventArgs.CameraRightEye    = new Point(edp.RightEyeNormalized.X, edp.RightEyeNormalized.Y);
				eventArgs.DistanceLeftEye   = edp.LeftEye.Z;
				eventArgs.DistanceRightEye  = edp.RightEye.Z;
				eventArgs.ValidityLeftEye   = ConvertToEyeValidity(edp.HasLeftEyePosition);
				eventArgs.ValidityRightEye  = ConvertToEyeValidity(edp.HasRightEyePosition);
			}
			else
			{
				eventArgs.CameraLeftEye     = _zeroPoint;
				eventArgs.CameraRightEye    = _zeroPoint;
				eventArgs.DistanceLeftEye   = 650;
				eventArgs.DistanceRightEye  = 650;
				eventArgs.ValidityLeftEye   = EyeValidity.ValidityValid;
				eventArgs.ValidityRightEye  = EyeValidity.ValidityValid;
			}

			RawGazeData.Raise(sender, eventArgs);
		}

		private void DisplaySizeObserverOnChanged(object sender, EngineStateValue<Tobii.Tech.NETCommon.Mathematics.Size> e)
		{
			// Display size is reread from the observer's current value, while the calibration
			// plane uses the event value and only when that value is valid.
			UpdateDisplaySize();

			if (e.IsValid)
			{
				_calibrationPlaneProvider.UpdateSize(new System.Windows.Size(e.Value.Width, e.Value.Height));
			}
		}

		private void ScreenBoundsObserverOnChanged(object sender, EngineStateValue<Rectangle> engineStateValue)
		{
			UpdateEyeTrackedScreen();
		}

		private void UserProfileNameObserverOnChanged(object sender, EngineStateValue<string> engineStateValue)
		{
			_currentUserName = engineStateValue.Value;
			CurrentUserNameChanged.Raise(this, new CurrentUserNameChangedEventArgs(engineStateValue.Value));
		}

		private void UserPresenceObserverOnChanged(object sender, EngineStateValue<UserPresence> engineStateValue)
		{
			// Presence is true only for a valid value equal to Present; any invalid state reports
			// not present.
			UserPresenceChanged.Raise(this, new UserPresenceChangedEventArgs(engineStateValue.IsValid && engineStateValue.Value == UserPresence.Present));
		}

		private void EyeTrackerStatusObserverOnChanged(object sender, EngineStateValue<EyeTrackingDeviceStatus> engineStateValue)
		{
			// Ignores the event value and reports IsEyeTrackerConnected, which reads the
			// observer's current value.
			EyeTrackerConnectedChanged.Raise(this, new EyeTrackerConnectedChangedEventArgs(IsEyeTrackerConnected));
		}

		private void SystemEventsOnDisplaySettingsChanged(object sender, EventArgs eventArgs)
		{
			UpdateEyeTrackedScreen();
		}

		private void UpdateEyeTrackedScreen()
		{
			// Missing or invalid bounds return here, so no Changing event is raised without a
			// matching Changed.
			if (_screenBoundsObserver.CurrentValue == null || !_screenBoundsObserver.CurrentValue.IsValid)
			{
				return;
			}
			EyeTrackedScreenChanging.Raise(this);

			Rectangle													screenBoundsObservable = _screenBoundsObserver.CurrentValue.Value;
			// Engine bounds are cast to integers and compared exactly with each screen's bounds.
			// For example, (0, 0, 1920, 1080) matches a screen with those pixel bounds, while a
			// width of 1919.6 becomes 1919, matches none and falls back to the primary screen.
			System.Drawing.Rectangle                                      boundsWrapper           = new System.Drawing.Rectangle((int)screenBoundsObservable.X, (int)screenBoundsObservable.Y, (int)screenBoundsObservable.Width, (int)screenBoundsObservable.Height);
			System.Windows.Forms.Screen                                   matchingScreen          = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.Bounds == boundsWrapper) ?? System.Windows.Forms.Screen.PrimaryScreen;
			EyeTrackedScreen = new ScreenWrapper(matchingScreen);

			EyeTrackedScreenChanged.Raise(this, new ScreenChangedEventArgs(EyeTrackedScreen));
		}

		private void UpdateDisplaySize()
		{
			if (_displaySizeObserver.CurrentValue == null || !_displaySizeObserver.CurrentValue.IsValid)
			{
				return;
			}
			Tobii.Tech.NETCommon.Mathematics.Size displaySizeObservable = _displaySizeObserver.CurrentValue.Value;
			DisplaySize = new System.Windows.Size(displaySizeObservable.Width, displaySizeObservable.Height);

			DisplaySizeChanged.Raise(this, new DisplaySizeChangedEventArgs(DisplaySize));
		}

		private void ServiceCallbackOnShutdownRequested(object sender, EventArgs eventArgs)
		{
			ClientShutdownRequested.Raise(this, new ClientShutdownRequestedEventArgs());
		}

		private void OnMouseOverrideActiveChanged(object sender, MouseMovementClientEventArgs args)
		{
			SetIsMouseOverride(args.IsMoving);
		}

		private void OnKeyboardOverrideActiveChanged(object sender, KeyboardTypingClientEventArgs args)
		{
			SetIsKeyboardTyping(args.IsTyping);
		}

		private void OnActiveInteractionClientChanged(object sender, ActiveInteractionClientChangedEventArgs args)
		{
			// The active flag is stored before IsEnabled changes, so the IsEnabled setter sees the
			// client as active and does not claim active status again.
			IsActiveInteractionClient = args.IsActive;

			bool enableGazeSelection = !args.IsGlobalPaused && args.IsActive;
			SetGazeSelectionEnabled(enableGazeSelection);

			// On becoming active, the mouse and keyboard states reported with the change are
			// applied; a value equal to the stored flag causes no work.
			if (args.IsActive)
			{
				SetIsMouseOverride(args.IsMouseOverride);
				SetIsKeyboardTyping(args.IsKeyboardTyping);
			}
		}

		private void OnPauseStatusChanged(object sender, PausedStatusEventArgs args)
		{
			var isActive = !args.IsPaused;
			// Unpausing enables gaze selection only for the active client; pausing always disables
			// it.
			SetGazeSelectionEnabled(isActive && IsActiveInteractionClient);

			if (isActive)
			{
				SetIsMouseOverride(args.IsMouseOverride);
				SetIsKeyboardTyping(args.IsKeyboardTyping);
			}
		}

		private void SetGazeSelectionEnabled(bool enabled)
		{
			IsEnabled = enabled;
		}

		private void SetIsMouseOverride(bool isMouseOverride)
		{
			if (isMouseOverride == _isMouseOverride)
			{
				return;
			}

			_isMouseOverride = isMouseOverride;

			// Acts only for the active client and only when keyboard typing has not already
			// disabled the region. Trace: mouse moves, so flags (true, true) are cached and the
			// region is turned off. Typing starts, which only sets its flag. The mouse stops, but
			// typing is still on, so nothing changes. Typing stops, and the cached (true, true) is
			// restored.
			if (IsActiveInteractionClient && !_isKeyboardTyping)
			{
				if (_isMouseOverride)
				{
					// Cached only when an override starts, so the values restored later are the
					// ones in force before it.
					CacheRegionInteractionState();

					_regionInteraction.IsEnabled = false;
					_regionInteraction.IsAlwaysInteractiveRegionEnabled = false;
				}
				else
				{
					_regionInteraction.IsEnabled = _isRegionInteractionEnabledBeforeOverride;
					_regionInteraction.IsAlwaysInteractiveRegionEnabled = _isAlwaysInteractiveEnabledBeforeOverride;
				}
			}
		}

		private void SetIsKeyboardTyping(bool isTyping)
		{
			if (isTyping == _isKeyboardTyping)
			{
				return;
			}

			_isKeyboardTyping = isTyping;

			// Mirrors SetIsMouseOverride: acts only for the active client and only when no mouse
			// override already holds the region off.
			if (IsActiveInteractionClient && !_isMouseOverride)
			{
				if (_isKeyboardTyping)
				{
					CacheRegionInteractionState();

					_regionInteraction.IsEnabled = false;
					_regionInteraction.IsAlwaysInteractiveRegionEnabled = false;
				}
				else
				{
					_regionInteraction.IsEnabled = _isRegionInteractionEnabledBeforeOverride;
					_regionInteraction.IsAlwaysInteractiveRegionEnabled = _isAlwaysInteractiveEnabledBeforeOverride;
				}
			}
		}

		private void CacheRegionInteractionState()
		{
			_isRegionInteractionEnabledBeforeOverride           = _regionInteraction.IsEnabled;
			_isAlwaysInteractiveEnabledBeforeOverride = _regionInteraction.IsAlwaysInteractiveRegionEnabled;
		}

		private void OnClientIsEnabledChanged(bool isEnabled)
		{
			ClientIsEnabledChanged?.Invoke(this, new ClientIsEnabledChangedEventArgs(isEnabled));
		}

		private void InitializeCurrentUserNameAsync()
		{
			if (_host == null)
			{
				return;
			}

			Task.Run(() =>
			         {
				         // Blocks a pool thread with no timeout until the engine answers. The
				         // answer goes through the same handler as observer changes, so
				         // CurrentUserNameChanged is raised for the initial name too.
				         var engineStateValue = _host.States.GetUserProfileNameAsync().GetAsyncValue(Timeout.InfiniteTimeSpan);
				         if (engineStateValue == null)
				         {
					         Log.Warn("Engine state value for current user name was null, this could indicate a problem with the engine.");
					         // A null answer leaves the name empty and raises no event.
					         _currentUserName = string.Empty;
				         }
				         else
				         {
					         UserProfileNameObserverOnChanged(this, engineStateValue);
				         }
			         });
		}

		private void InitializeFeedbackViews()
		{
			// Only these three dwell types have views; CurrentFeedback looks up the dwell type
			// from the settings in this dictionary.
			_dwellFeedbackViews = new Dictionary<DwellFeedbackType, IFeedbackView>();

			_dwellFeedbackViews[DwellFeedbackType.Invisible]      = new InvisibleFeedback();
			_dwellFeedbackViews[DwellFeedbackType.ShrinkingCircle] = new ShrinkingDotFeedback(_settingsProvider, this);
			_dwellFeedbackViews[DwellFeedbackType.ClockFace]      = new ClockFeedback(_settingsProvider, this);
		}

		private void OnEasyCalibrationStarted(object o, EventArgs args)
		{
			lock (_easyCalibrationRunningLock)
			{
				// Read under the same lock by IsTopmostConfigurationActive.
				_isEasyCalibrationActive = true;
			}
		}

		private void OnEasyCalibrationCompleted(object o, CalibrationCompletedEventArgs args)
		{
			lock (_easyCalibrationRunningLock)
			{
				_isEasyCalibrationActive = false;
			}
		}
	}
}
