/*
 * Connects a callback-based service to a WPF application. It implements the server's callback
 * interfaces and turns each incoming call into a .NET event for local handlers. Each public event
 * subscribes on the server when its first handler is attached and unsubscribes when its last
 * handler is removed. The active event ids are kept so ResubscribeEvents can replay them after a
 * reconnect. Handlers are attached and removed only on the main dispatcher thread, most callbacks
 * are queued back to that thread, and gaze data is raised on the calling thread. Server queries
 * are answered by running the region manager on the main thread, and EyeControlService must be
 * assigned before any handler is attached.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using Tobii.QuavaRia.Client.Interaction;
using Tobii.QuavaRia.Client.Utilities;
using Tobii.QuavaRia.Common;
using Tobii.QuavaRia.Common.Data;
using Tobii.QuavaRia.Common.ServiceContracts;
using Tobii.QuavaRia.Common.Settings;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Tobii.QuavaRia.Client.Services
{
	/// <summary>
	/// Methods callable from Eye Control Server
	/// </summary>
	[CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class ClientInteractionManager : IEyeControlServiceCallback, IInteractionServiceCallback, IEyeTrackerServiceCallback, IUserProfileServiceCallback, ISettingsServiceCallback, IInteractionManager
	{
		#region Private fields

		/// <summary>
		/// Event ids registered on the server. Subscribe appends an id after a successful server
		/// call and Unsubscribe removes every copy of it. ResubscribeEvents replays this list as it
		/// stands.
		/// </summary>
		private readonly List<EyeControlServiceEventId> _subscribedEvents = new List<EyeControlServiceEventId>();
		/// <summary>
		/// Dispatcher of the main thread. ThrowIfWrongThread checks against it, and the callbacks
		/// marshal their work onto it.
		/// </summary>
		private readonly Dispatcher _mainDispatcher;
		/// <summary>
		/// Built in the constructor with the same dispatcher and error service. It answers the
		/// query and activation callbacks, and its region changes drive the off-window mode sent to
		/// the server.
		/// </summary>
		private readonly InteractionRegionManager _regionManager;
		private readonly IErrorReportingService _errorReportingService;
		/// <summary>
		/// Null until the EyeControlService setter runs. Subscribe throws InvalidOperationException
		/// while it is still null.
		/// </summary>
		private IEyeControlService _eyeControlService;
		/// <summary>
		/// Last off-window mode sent to the server. It starts false, so nothing is sent until a
		/// screen-bound region first appears.
		/// </summary>
		private bool _offWindowProcessingEnabled;
		/// <summary>
		/// Milliseconds QueryPoint waits for the main thread to answer. It starts at 5000 and grows
		/// by 1000 after each timeout.
		/// </summary>
		private int _queryPointTimeout = 5000;

		#endregion

		#region Internal properties

		/// <summary>
		/// The setter rejects only null. A later assignment replaces the current service without
		/// unsubscribing anything on the old one.
		/// </summary>
		internal IEyeControlService EyeControlService
		{
			get { return _eyeControlService; }
			set
			{
				if (value == null) { throw new ArgumentNullException("value"); }
				_eyeControlService = value;
			}
		}

		/// <summary>
		/// Exposes the concrete region manager only through the IRegionManager interface.
		/// </summary>
		internal IRegionManager RegionManager { get { return _regionManager; } }

		/// <summary>
		/// Same dispatcher the constructor received. The callbacks use it to reach the main thread.
		/// </summary>
		internal Dispatcher MainDispatcher { get { return _mainDispatcher; } }

		#endregion

		#region Events

		#region Private event fields

		/// <summary>
		/// Backing delegates for the custom event accessors below. Null means no local handler, and
		/// the accessors test exactly that to decide when to call the server.
		/// </summary>
		private EventHandler<EventArgs> _serverIsShuttingDown;
		private EventHandler<Interaction.TrackedEyeChangedEventArgs> _trackedEyeChangedEvent;
		private EventHandler<UserProfileSwitchedEventArgs> _userProfileSwitchedEvent;
		private EventHandler<UserProfileChangedEventArgs> _userProfileChangedEvent;
		private EventHandler<ClientInteractionSettingsChangedEventArgs> _clientInteractionSettingsChangedEvent;
		private EventHandler<ClientPropertyStoreChangedEventArgs> _clientPropertyStoreChangedEvent;
		private EventHandler<EventArgs> _calibrationStarted;
		private EventHandler<EventArgs> _calibrationCalculationStarted;
		private EventHandler<CalibrationMoveNextPointEventArgs> _calibrationMoveToNextPoint;
		private EventHandler<CalibrationFinishedEventArgs> _calibrationFinished;
		private EventHandler<CalibrationChangedEventArgs> _calibrationChanged;
		private EventHandler<InteractionModeChangedEventArgs> _interactionModeChanged;
		private EventHandler<VisibilityChangedEventArgs> _trackStatusVisibleChanged;
		private EventHandler<ConnectionStateChangedEventArgs> _connectionStateChanged;
		private EventHandler<EyeTrackerInformationChangedEventArgs> _eyeTrackerInfoChanged;
		private EventHandler<CalibrationPlaneSizeChangedEventArgs> _calibrationPlaneSizeChanged;
		private EventHandler<IsEnabledChangedEventArgs> _winControlEnabledChanged;
		private EventHandler<CurrentCultureChangedEventArgs> _currentCultureChanged;
		private EventHandler<Interaction.GazeDataEventArgs> _gazeDataEvent;
		private EventHandler<ClientSettingsChangedEventArgs> _clientSettingsChanged;
		private EventHandler<ServerSettingsChangedEventArgs> _serverSettingsChanged;
		private EventHandler<Interaction.RawGazeDataEventArgs> _rawGazeDataEvent;
		private EventHandler<EventArgs> _clientsChanged;
		private EventHandler<FirmwareUpgradeStartedEventArgs> _firmwareUpgradeStarted;
		private EventHandler<FirmwareUpgradeEndedEventArgs> _firmwareUpgradeEnded;
		private EventHandler<FirmwareUpgradeProgressEventArgs> _firmwareUpgradeProgress;

		#endregion

		/// <summary>
		/// Every event below follows this pattern. The first added handler triggers a server
		/// Subscribe, and removing the last one triggers Unsubscribe. Both run only on the main
		/// thread.
		/// </summary>
		public event EventHandler<EventArgs> ServerIsShuttingDown
		{
			add
			{
				ThrowIfWrongThread();

				// Subscribe runs before the handler is combined in. If the server call throws, no
				// handler is attached, nothing is recorded, and the next add tries the server
				// again.
				if (_serverIsShuttingDown == null)
				{
					Subscribe(EyeControlServiceEventId.ServerIsShuttingDown);
				}

				_serverIsShuttingDown += value;
			}
			remove
			{
				ThrowIfWrongThread();

				// The handler is removed first so the null test reflects what is left. Removing a
				// handler while none are attached leaves the field null, so Unsubscribe is still
				// called.
				_serverIsShuttingDown -= value;

				if (_serverIsShuttingDown == null)
				{
					Unsubscribe(EyeControlServiceEventId.ServerIsShuttingDown);
				}
			}
		}

		public event EventHandler<Interaction.TrackedEyeChangedEventArgs> TrackedEyeChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_trackedEyeChangedEvent == null)
				{
					Subscribe(EyeControlServiceEventId.TrackedEyeChanged);
				}
				_trackedEyeChangedEvent += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_trackedEyeChangedEvent -= value;

				if (_trackedEyeChangedEvent == null)
				{
					Unsubscribe(EyeControlServiceEventId.TrackedEyeChanged);
				}
			}
		}

		/// <summary>
		/// Handlers of this event run on the service callback thread rather than the main thread;
		/// see OnGazeData.
		/// </summary>
		public event EventHandler<Interaction.GazeDataEventArgs> GazeData
		{
			add
			{
				ThrowIfWrongThread();

				if (_gazeDataEvent == null)
				{
					Subscribe(EyeControlServiceEventId.GazeData);
				}
				_gazeDataEvent += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_gazeDataEvent -= value;

				if (_gazeDataEvent == null)
				{
					Unsubscribe(EyeControlServiceEventId.GazeData);
				}
			}
		}

		/// <summary>
		/// Raised by OnClientSettingsChanged with the client name and the wrapped settings.
		/// </summary>
		public event EventHandler<ClientSettingsChangedEventArgs> ClientSettingsChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_clientSettingsChanged == null)
				{
					Subscribe(EyeControlServiceEventId.ClientSettingsChanged);
				}
				_clientSettingsChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_clientSettingsChanged -= value;

				if (_clientSettingsChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.ClientSettingsChanged);
				}
			}
		}

		

		/// <summary>
		/// Raised by OnServerSettingsChanged with the settings wrapped in Client.ServerSettings.
		/// </summary>
		public event EventHandler<ServerSettingsChangedEventArgs> ServerSettingsChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_serverSettingsChanged == null)
				{
					Subscribe(EyeControlServiceEventId.ServerSettingsChanged);
				}
				_serverSettingsChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_serverSettingsChanged -= value;

				if (_serverSettingsChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.ServerSettingsChanged);
				}
			}
		}

		

		public event EventHandler<UserProfileSwitchedEventArgs> UserProfileSwitched
		{
			add
			{
				ThrowIfWrongThread();

				if (_userProfileSwitchedEvent == null)
				{
					Subscribe(EyeControlServiceEventId.UserProfileSwitched);
				}
				_userProfileSwitchedEvent += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_userProfileSwitchedEvent -= value;

				if (_userProfileSwitchedEvent == null)
				{
					Unsubscribe(EyeControlServiceEventId.UserProfileSwitched);
				}
			}
		}

		/// <summary>
		/// The server-side id for this event is ProfileChanged, not UserProfileChanged.
		/// </summary>
		public event EventHandler<UserProfileChangedEventArgs> UserProfileChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_userProfileChangedEvent == null)
				{
					Subscribe(EyeControlServiceEventId.ProfileChanged);
				}
				_userProfileChangedEvent += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_userProfileChangedEvent -= value;

				if (_userProfileChangedEvent == null)
				{
					Unsubscribe(EyeControlServiceEventId.ProfileChanged);
				}
			}
		}

		/// <summary>
		/// Raised with the profile and client names passed by the server.
		/// </summary>
		public event EventHandler<ClientInteractionSettingsChangedEventArgs> ClientInteractionSettingsChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_clientInteractionSettingsChangedEvent == null)
				{
					Subscribe(EyeControlServiceEventId.ClientInteractionSettingsChanged);
				}
				_clientInteractionSettingsChangedEvent += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_clientInteractionSettingsChangedEvent -= value;

				if (_clientInteractionSettingsChangedEvent == null)
				{
					Unsubscribe(EyeControlServiceEventId.ClientInteractionSettingsChanged);
				}
			}
		}

		public event EventHandler<ClientPropertyStoreChangedEventArgs> ClientPropertyStoreChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_clientPropertyStoreChangedEvent == null)
				{
					Subscribe(EyeControlServiceEventId.ClientPropertyStoreChanged);
				}
				_clientPropertyStoreChangedEvent += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_clientPropertyStoreChangedEvent -= value;

				if (_clientPropertyStoreChangedEvent == null)
				{
					Unsubscribe(EyeControlServiceEventId.ClientPropertyStoreChanged);
				}
			}
		}

		/// <summary>
		/// The three calibration step events below carry no data except MoveToNextPoint, which
		/// carries the point coordinates.
		/// </summary>
		public event EventHandler<EventArgs> CalibrationStarted
		{
			add
			{
				ThrowIfWrongThread();

				if (_calibrationStarted == null)
				{
					Subscribe(EyeControlServiceEventId.CalibrationStarted);
				}
				_calibrationStarted += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_calibrationStarted -= value;

				if (_calibrationStarted == null)
				{
					Unsubscribe(EyeControlServiceEventId.CalibrationStarted);
				}
			}
		}

		/// <summary>
		/// Subscribes under the CalibrationMoveToNextPoint id.
		/// </summary>
		public event EventHandler<CalibrationMoveNextPointEventArgs> MoveToNextPoint
		{
			add
			{
				ThrowIfWrongThread();

				if (_calibrationMoveToNextPoint == null)
				{
					Subscribe(EyeControlServiceEventId.CalibrationMoveToNextPoint);
				}
				_calibrationMoveToNextPoint += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_calibrationMoveToNextPoint -= value;

				if (_calibrationMoveToNextPoint == null)
				{
					Unsubscribe(EyeControlServiceEventId.CalibrationMoveToNextPoint);
				}
			}
		}

		/// <summary>
		/// Subscribes under the CalibrationCalculationStarted id.
		/// </summary>
		public event EventHandler<EventArgs> CalculatingCalibration
		{
			add
			{
				ThrowIfWrongThread();

				if (_calibrationCalculationStarted == null)
				{
					Subscribe(EyeControlServiceEventId.CalibrationCalculationStarted);
				}
				_calibrationCalculationStarted += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_calibrationCalculationStarted -= value;

				if (_calibrationCalculationStarted == null)
				{
					Unsubscribe(EyeControlServiceEventId.CalibrationCalculationStarted);
				}
			}
		}

		public event EventHandler<CalibrationFinishedEventArgs> CalibrationFinished
		{
			add
			{
				ThrowIfWrongThread();

				if (_calibrationFinished == null)
				{
					Subscribe(EyeControlServiceEventId.CalibrationFinished);
				}
				_calibrationFinished += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_calibrationFinished -= value;

				if (_calibrationFinished == null)
				{
					Unsubscribe(EyeControlServiceEventId.CalibrationFinished);
				}
			}
		}

		public event EventHandler<CalibrationChangedEventArgs> CalibrationChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_calibrationChanged == null)
				{
					Subscribe(EyeControlServiceEventId.CalibrationChanged);
				}
				_calibrationChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_calibrationChanged -= value;

				if (_calibrationChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.CalibrationChanged);
				}
			}
		}

		public event EventHandler<InteractionModeChangedEventArgs> InteractionModeChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_interactionModeChanged == null)
				{
					Subscribe(EyeControlServiceEventId.InteractionModeChanged);
				}
				_interactionModeChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_interactionModeChanged -= value;

				if (_interactionModeChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.InteractionModeChanged);
				}
			}
		}

		/// <summary>
		/// Uses the TrackStatusVisibilityChanged id and is raised with the visible flag from
		/// OnTrackStatusVisibilityChanged.
		/// </summary>
		public event EventHandler<VisibilityChangedEventArgs> TrackStatusVisiblityChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_trackStatusVisibleChanged == null)
				{
					Subscribe(EyeControlServiceEventId.TrackStatusVisibilityChanged);
				}
				_trackStatusVisibleChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_trackStatusVisibleChanged -= value;

				if (_trackStatusVisibleChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.TrackStatusVisibilityChanged);
				}
			}
		}

		public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_connectionStateChanged == null)
				{
					Subscribe(EyeControlServiceEventId.ConnectionStateChanged);
				}
				_connectionStateChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_connectionStateChanged -= value;

				if (_connectionStateChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.ConnectionStateChanged);
				}
			}
		}

		public event EventHandler<EyeTrackerInformationChangedEventArgs> EyeTrackerInfoChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_eyeTrackerInfoChanged == null)
				{
					Subscribe(EyeControlServiceEventId.EyeTrackerInfoChanged);
				}
				_eyeTrackerInfoChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_eyeTrackerInfoChanged -= value;

				if (_eyeTrackerInfoChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.EyeTrackerInfoChanged);
				}
			}
		}

		public event EventHandler<CalibrationPlaneSizeChangedEventArgs> CalibrationPlaneSizeChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_calibrationPlaneSizeChanged == null)
				{
					Subscribe(EyeControlServiceEventId.CalibrationPlaneSizeChanged);
				}
				_calibrationPlaneSizeChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_calibrationPlaneSizeChanged -= value;

				if (_calibrationPlaneSizeChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.CalibrationPlaneSizeChanged);
				}
			}
		}

		/// <summary>
		/// Subscribes under the WindowsControlEnabledChanged id and is raised from
		/// OnWindowsControlEnabledChanged.
		/// </summary>
		public event EventHandler<IsEnabledChangedEventArgs> IsWindowsControlEnabledChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_winControlEnabledChanged == null)
				{
					Subscribe(EyeControlServiceEventId.WindowsControlEnabledChanged);
				}
				_winControlEnabledChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_winControlEnabledChanged -= value;
				if (_winControlEnabledChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.WindowsControlEnabledChanged);
				}
			}
		}

		/// <summary>
		/// Like GazeData, this is raised directly on the callback thread. Handler exceptions are
		/// logged and not rethrown.
		/// </summary>
		public event EventHandler<Interaction.RawGazeDataEventArgs> RawGazeData
		{
			add
			{
				ThrowIfWrongThread();

				if (_rawGazeDataEvent == null)
				{
					Subscribe(EyeControlServiceEventId.RawGazeData);
				}
				_rawGazeDataEvent += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_rawGazeDataEvent -= value;
				if (_rawGazeDataEvent == null)
				{
					Unsubscribe(EyeControlServiceEventId.RawGazeData);
				}
			}
		}

		public event EventHandler<CurrentCultureChangedEventArgs> CurrentCultureChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_currentCultureChanged == null)
				{
					Subscribe(EyeControlServiceEventId.CurrentCultureChanged);
				}
				_currentCultureChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_currentCultureChanged -= value;
				if (_currentCultureChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.CurrentCultureChanged);
				}
			}
		}

		/// <summary>
		/// Carries no data. Handlers learn only that the set of registered clients changed.
		/// </summary>
		public event EventHandler<EventArgs> RegisteredClientsChanged
		{
			add
			{
				ThrowIfWrongThread();

				if (_clientsChanged == null)
				{
					Subscribe(EyeControlServiceEventId.RegisteredClientsChanged);
				}
				_clientsChanged += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_clientsChanged -= value;

				if (_clientsChanged == null)
				{
					Unsubscribe(EyeControlServiceEventId.RegisteredClientsChanged);
				}
			}
		}

		/// <summary>
		/// The three firmware upgrade events are raised on the main thread from the matching eye
		/// tracker callbacks.
		/// </summary>
		public event EventHandler<FirmwareUpgradeStartedEventArgs> FirmwareUpgradeStarted
		{
			add
			{
				ThrowIfWrongThread();

				if (_firmwareUpgradeStarted == null)
				{
					Subscribe(EyeControlServiceEventId.FirmwareUpgradeStarted);
				}
				_firmwareUpgradeStarted += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_firmwareUpgradeStarted -= value;

				if (_firmwareUpgradeStarted == null)
				{
					Unsubscribe(EyeControlServiceEventId.FirmwareUpgradeStarted);
				}
			}
		}

		public event EventHandler<FirmwareUpgradeEndedEventArgs> FirmwareUpgradeEnded
		{
			add
			{
				ThrowIfWrongThread();

				if (_firmwareUpgradeEnded == null)
				{
					Subscribe(EyeControlServiceEventId.FirmwareUpgradeEnded);
				}
				_firmwareUpgradeEnded += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_firmwareUpgradeEnded -= value;

				if (_firmwareUpgradeEnded == null)
				{
					Unsubscribe(EyeControlServiceEventId.FirmwareUpgradeEnded);
				}
			}
		}

		public event EventHandler<FirmwareUpgradeProgressEventArgs> FirmwareUpgradeProgress
		{
			add
			{
				ThrowIfWrongThread();

				if (_firmwareUpgradeProgress == null)
				{
					Subscribe(EyeControlServiceEventId.FirmwareUpgradeProgress);
				}
				_firmwareUpgradeProgress += value;
			}
			remove
			{
				ThrowIfWrongThread();

				_firmwareUpgradeProgress -= value;

				if (_firmwareUpgradeProgress == null)
				{
					Unsubscribe(EyeControlServiceEventId.FirmwareUpgradeProgress);
				}
			}
		}

		#endregion

		/// <summary>
		/// Both arguments are required. RegisteredRegionsChanged is hooked here, so every change to
		/// the registered regions can update the server's off-window mode from the start.
		/// </summary>
		public ClientInteractionManager(Dispatcher mainDispatcher, IErrorReportingService errorReportingService)
		{
			if (mainDispatcher == null)
			{
				throw new ArgumentNullException("mainDispatcher");
			}

			if (errorReportingService == null)
			{
				throw new ArgumentNullException("errorReportingService");
			}

			_mainDispatcher = mainDispatcher;
			_errorReportingService = errorReportingService;
			_regionManager = new InteractionRegionManager(mainDispatcher, _errorReportingService);
			_regionManager.RegisteredRegionsChanged += RegionManager_RegisteredRegionsChanged;
		}

		/// <summary>
		/// Enabled is set true only here. The constructor builds the region manager but does not
		/// enable it.
		/// </summary>
		public void ActivateRegionManager()
		{
			_regionManager.Enabled = true;
		}

		/// <summary>
		/// Recomputes whether any screen-bound region is registered and calls the server only on a
		/// change. Registering the first screen-bound region turns false into true and sends true.
		/// A second one leaves the value true and sends nothing. Removing all of them sends false.
		/// </summary>
		private void RegionManager_RegisteredRegionsChanged(object sender, EventArgs e)
		{
			var prevOffWindowProcessingEnabled = _offWindowProcessingEnabled;
			// We only send an offWindow mode true if there are screen bound regions registered. 
			_offWindowProcessingEnabled = _regionManager.RegisteredRegions.Values.FirstOrDefault(x => x.BindingType == RegionBindingType.ScreenBound) != null;

			// We only change settings if our state is actually different. 
			if (_offWindowProcessingEnabled != prevOffWindowProcessingEnabled)
			{
				_eyeControlService.SetOffWindowProcessingMode(_offWindowProcessingEnabled);
			}
		}

		// Called when we reconnect to the server, to make sure we are subscribed to the correct events
		public void ResubscribeEvents()
		{
			// Calls the server directly instead of through Subscribe, so the list is not appended
			// to again and existing handlers are untouched. Exceptions from the server call
			// propagate unwrapped.
			foreach (var subscribedEvent in _subscribedEvents)
			{
				_eyeControlService.Subscribe(subscribedEvent);
			}			
		}

		/// <summary>
		/// Registers interest on the server and converts a service fault into
		/// UnauthorizedAccessException carrying the fault's message. Other exception types
		/// propagate as they are. The id is recorded only after the call returns normally.
		/// </summary>
		private void Subscribe(EyeControlServiceEventId eventId)
		{
			if (_eyeControlService == null)
			{
				throw new InvalidOperationException("No EyeControlService registered.");
			}

			try
			{
				_eyeControlService.Subscribe(eventId);
			}
			catch (FaultException<ServiceFaultDescriptor> ex)
			{
				throw new UnauthorizedAccessException(ex.Detail.Message);
			}
			catch (EndpointNotFoundException e)
			{
				// An unreachable endpoint is wrapped so callers see QuavaRiaException instead of a
				// WCF exception.
				throw new QuavaRiaException("There was a problem trying to communicate with the server.", e);
			}

			_subscribedEvents.Add(eventId);
		}

		/// <summary>
		/// When TecClient.IsServerRunning is false, the server call is skipped but the id is still
		/// dropped, so a later ResubscribeEvents will not restore it. If the call throws
		/// EndpointNotFoundException, the id stays recorded because RemoveAll comes after the call.
		/// </summary>
		private void Unsubscribe(EyeControlServiceEventId eventId)
		{
			try
			{
				if (TecClient.IsServerRunning)
				{
					_eyeControlService.Unsubscribe(eventId);
				}

				_subscribedEvents.RemoveAll(id => id == eventId);
			}
			catch (EndpointNotFoundException e)
			{
				throw new QuavaRiaException("There was a problem communicating with the server.", e);
			}
		}

		# region Callback methods

		/// <summary>
		/// Answers the server's hit test at a point. It runs the region manager's QueryPoint on the
		/// main thread from a task and waits at most _queryPointTimeout milliseconds. When the task
		/// finishes in time, its result is returned, which may itself be null.
		/// </summary>
		ClientObjectData IInteractionServiceCallback.QueryPoint(System.Windows.Point point)
		{
			ClientObjectData objectData = null;
			// Wait with a timeout returns false instead of throwing when time runs out. Inside the
			// task, Invoke blocks until the main thread has run the query.
			var completed = Task.Factory.StartNew(() =>
			{
				Func<ClientObjectData> queryPointOnMainThread = () => _regionManager.QueryPoint(point);
				objectData = MainDispatcher.Invoke(queryPointOnMainThread);
			}).Wait(_queryPointTimeout);

			if (completed)
				return objectData;

			_errorReportingService.LogWarn("Client failed to respond to QueryPoint call within " + _queryPointTimeout + " for process '" + Process.GetCurrentProcess().ProcessName + "'");
			// The increase is kept for all later calls and nothing here lowers it. Starting from
			// 5000, successive timeouts wait 6000, then 7000.
			_queryPointTimeout += 1000;
			return null;
		}

		/// <summary>
		/// Blocks the callback thread with a synchronous Invoke until the main thread has looked up
		/// the object, then returns the result to the server. The finally blocks log even when the
		/// lookup throws, and the exception then reaches the server call.
		/// </summary>
		ClientObjectData IInteractionServiceCallback.QueryObject(Guid objectId)
		{
			_errorReportingService.LogDebug("TAM-1599: Invoking QueryObject");
			try
			{
				Func<ClientObjectData> queryObjectOnMainThread = () =>
				{
					_errorReportingService.LogDebug("TAM-1599: Entering QueryObject");
					try
					{
						return _regionManager.QueryObject(objectId);
					}
					finally
					{
						_errorReportingService.LogDebug("TAM-1599: Leaving QueryObject");
					}
				};
				return MainDispatcher.Invoke(queryObjectOnMainThread);
			}
			finally
			{
				_errorReportingService.LogDebug("TAM-1599: Invocation of QueryObject complete");
			}
		}

		/// <summary>
		/// Uses the same blocking pattern as QueryObject. The region manager's bool result is
		/// returned to the server.
		/// </summary>
		bool IInteractionServiceCallback.SetFocusedObject(Guid objectId)
		{
			_errorReportingService.LogDebug("TAM-1599: Invoking SetFocusedObject");
			try
			{
				Func<bool> setFocusOnMainThread = () =>
					{
						_errorReportingService.LogDebug("TAM-1599: Entering SetFocusedObject");
						try
						{
							return _regionManager.SetFocusedObject(objectId);
						}
						finally
						{
							_errorReportingService.LogDebug("TAM-1599: Leaving SetFocusedObject");
						}
					};
				return MainDispatcher.Invoke(setFocusOnMainThread);
			}
			finally
			{
				_errorReportingService.LogDebug("TAM-1599: Invocation of SetFocusedObject complete");
			}
		}

		/// <summary>
		/// Queued with BeginInvoke and not awaited, so the server call returns before the
		/// activation runs. Any exception in the activation surfaces on the main thread instead of
		/// reaching the server.
		/// </summary>
		void IInteractionServiceCallback.ActivateObject(Guid objectId, ActivationAction action)
		{
			MainDispatcher.BeginInvoke((Action) (() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering ActivateObject");
				_regionManager.ActivateObject(objectId, action);
				_errorReportingService.LogDebug("TAM-1599: Leaving ActivateObject");
			}));
		}

		/// <summary>
		/// Queued to the main thread. The handler field is read only when the work runs, so
		/// handlers removed in the meantime are not called. The server's Eye value is converted to
		/// the client Eye enum first.
		/// </summary>
		void IEyeTrackerServiceCallback.OnTrackedEyeChanged(Common.Data.Eye trackedEye)
		{
			MainDispatcher.BeginInvoke((Action) (() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnTrackedEyeChanged");
				var clientEye = trackedEye.ConvertEnumToEnum<Common.Data.Eye, Eye>();

				var handler = _trackedEyeChangedEvent;
				if (handler != null)
					handler(this, new Interaction.TrackedEyeChangedEventArgs(clientEye));
				_errorReportingService.LogDebug("TAM-1599: Leaving OnTrackedEyeChanged");
			}));
		}
		
		/// <summary>
		/// Passes the profile name unchanged to the event arguments.
		/// </summary>
		void IUserProfileServiceCallback.OnUserProfileSwitched(string profileName)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnUserProfileSwitched");
				var handler = _userProfileSwitchedEvent;
				if (handler != null)
					handler(this, new UserProfileSwitchedEventArgs(profileName));
				_errorReportingService.LogDebug("TAM-1599: Leaving OnUserProfileSwitched");
			}));
		}

		/// <summary>
		/// Runs on the calling callback thread without marshalling. The delegate is copied to a
		/// local so a removal on the main thread cannot null it between the test and the call.
		/// Handler exceptions go to LogErrorLogarithmic and are swallowed, so the callback returns
		/// normally.
		/// </summary>
		void IEyeTrackerServiceCallback.OnGazeData(TimestampedPoint item)
		{
			var handler = _gazeDataEvent;
			if (handler != null)
			{
				try
				{
					handler(this, new Interaction.GazeDataEventArgs(item.X, item.Y));
				}
				catch (Exception e)
				{
					_errorReportingService.LogErrorLogarithmic("Error in OnGazeData", e);
				}
			}
		}

		/// <summary>
		/// The server settings are wrapped in Client.ClientSettings only when a handler exists, so
		/// no conversion happens without listeners.
		/// </summary>
		void ISettingsServiceCallback.OnClientSettingsChanged(string clientName, Common.Settings.ClientSettings settings)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnClientSettingsChanged");
				var handler = _clientSettingsChanged;
				if (handler != null)
				{
					var clientSettings = new Client.ClientSettings(settings);
					handler(this, new ClientSettingsChangedEventArgs(clientName, clientSettings));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnClientSettingsChanged");
			}));
		}

		/// <summary>
		/// Follows the same pattern as OnClientSettingsChanged but writes no debug log lines.
		/// </summary>
		void ISettingsServiceCallback.OnServerSettingsChanged(Common.Settings.ServerSettings settings)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				var handler = _serverSettingsChanged;
				if (handler != null)
				{
					var serverSettings = new Client.ServerSettings(settings);
					handler(this, new ServerSettingsChangedEventArgs(serverSettings));
				}
			}));
		}

		/// <summary>
		/// Same pattern as OnGazeData, but the whole raw item is handed to the event arguments.
		/// </summary>
		void IEyeTrackerServiceCallback.OnRawGazeData(RawGazeDataItem item)
		{
			var handler = _rawGazeDataEvent;
			if (handler != null)
			{
				try
				{
					handler(this, new Interaction.RawGazeDataEventArgs(item));
				}
				catch (Exception e)
				{
					_errorReportingService.LogErrorLogarithmic("Error in OnRawGazeData", e);
				}

			}
		}
		/// <summary>
		/// The event arguments are built without any data from the server.
		/// </summary>
		void IEyeTrackerServiceCallback.OnFirmwareUpgradeStarted()
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnFirmwareUpgradeStarted");
				var handler = _firmwareUpgradeStarted;
				if (handler != null)
				{
					handler(this, new FirmwareUpgradeStartedEventArgs());
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnFirmwareUpgradeStarted");
			}));
		}

		/// <summary>
		/// Converts the server's upgrade result to the client enum before raising, and only then
		/// checks for a handler.
		/// </summary>
		void IEyeTrackerServiceCallback.OnFirmwareUpgradeEnded(Common.Data.FirmwareUpgradeResult result)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnFirmwareUpgradeEnded");
				var clientResult = result.ConvertEnumToEnum<Common.Data.FirmwareUpgradeResult, Client.FirmwareUpgradeResult>();

				var handler = _firmwareUpgradeEnded;
				if (handler != null)
				{
					handler(this, new FirmwareUpgradeEndedEventArgs(clientResult));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnFirmwareUpgradeEnded");
			}));
		}

		/// <summary>
		/// An indeterminate upgrade uses the message-only arguments and drops currentStep,
		/// numberOfSteps and percent. Otherwise all four values are passed. The arguments are built
		/// before the handler test.
		/// </summary>
		void IEyeTrackerServiceCallback.OnFirmwareUpgradeProgress(bool isIndeterminate, string message, int currentStep, int numberOfSteps, int percent)
		{
			MainDispatcher.BeginInvoke((Action) (() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnFirmwareUpgradeProgress");
				var handler = _firmwareUpgradeProgress;

				var args = isIndeterminate ?
					new FirmwareUpgradeProgressEventArgs(message) :
					new FirmwareUpgradeProgressEventArgs(message, currentStep, numberOfSteps, percent);

				if (handler != null)
				{
					handler(this, args);
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnFirmwareUpgradeProgress");
			}));
		}

		/// <summary>
		/// Converts the change type to the client enum. Note that the event arguments take the
		/// change type first and the profile name second, the reverse of this method's parameters.
		/// </summary>
		void IUserProfileServiceCallback.OnUserProfileChanged(string profileName, Common.Data.UserProfileChangeType changeType)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnUserProfileChanged");
				var clientChangeType = changeType.ConvertEnumToEnum<Common.Data.UserProfileChangeType, Client.UserProfileChangeType>();

				var handler = _userProfileChangedEvent;
				if (handler != null)
				{
					handler(this, new UserProfileChangedEventArgs(clientChangeType, profileName));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnUserProfileChanged");
			}));
		}

		/// <summary>
		/// Passes both names through unchanged.
		/// </summary>
		void IUserProfileServiceCallback.OnClientInteractionSettingsChanged(string profileName, string clientName)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnClientInteractionSettingsChanged");
				var handler = _clientInteractionSettingsChangedEvent;
				if (handler != null)
				{
					handler(this, new ClientInteractionSettingsChangedEventArgs(profileName, clientName));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnClientInteractionSettingsChanged");
			}));
		}

		/// <summary>
		/// Same shape as OnClientInteractionSettingsChanged, but raises the property store event.
		/// </summary>
		void IUserProfileServiceCallback.OnClientPropertyStoreChanged(string profileName, string clientName)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnClientPropertyStoreChanged");
				var handler = _clientPropertyStoreChangedEvent;
				if (handler != null)
				{
					handler(this, new ClientPropertyStoreChangedEventArgs(profileName, clientName));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnClientPropertyStoreChanged");
			}));
		}

		/// <summary>
		/// Converts the server's interaction mode to Client.InteractionMode before raising.
		/// </summary>
		void IInteractionServiceCallback.OnInteractionModeChanged(Common.Data.InteractionMode interactionMode)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnInteractionModeChanged");
				var clientMode = interactionMode.ConvertEnumToEnum<Common.Data.InteractionMode, Client.InteractionMode>();

				var handler = _interactionModeChanged;
				if (handler != null)
				{
					handler(this, new InteractionModeChangedEventArgs(clientMode));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnInteractionModeChanged");
			}));
		}

		/// <summary>
		/// Passes the visible flag through unchanged.
		/// </summary>
		void IEyeTrackerServiceCallback.OnTrackStatusVisibilityChanged(bool visible)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnTrackStatusVisibilityChanged");
					var handler = _trackStatusVisibleChanged;
				if (handler != null)
				{
					handler(this, new VisibilityChangedEventArgs(visible));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnTrackStatusVisibilityChanged");
			}));
		}

		/// <summary>
		/// Passes the connection flag through unchanged.
		/// </summary>
		void IEyeTrackerServiceCallback.OnConnectionStateChanged(bool isConnected)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnConnectionStateChanged");
				var handler = _connectionStateChanged;
				if (handler != null)
				{
					handler(this, new ConnectionStateChangedEventArgs(isConnected));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnConnectionStateChanged");
			}));
		}

		/// <summary>
		/// Wraps the server info in Client.EyeTrackerInfo even when no handler is attached.
		/// </summary>
		void IEyeTrackerServiceCallback.OnEyeTrackerInfoChanged(Common.Data.EyeTrackerInfo info)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnEyeTrackerInfoChanged");
				var clientInfo = new Client.EyeTrackerInfo(info);

				var handler = _eyeTrackerInfoChanged;
				if (handler != null)
				{
					handler(this, new EyeTrackerInformationChangedEventArgs(clientInfo));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnEyeTrackerInfoChanged");
			}));
		}

		/// <summary>
		/// The WPF Size from the server is passed on as it arrives.
		/// </summary>
		void IEyeTrackerServiceCallback.OnCalibrationPlaneSizeChanged(Size size)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnCalibrationPlaneSizeChanged");
				var handler = _calibrationPlaneSizeChanged;
				if (handler != null)
				{
					handler(this, new CalibrationPlaneSizeChangedEventArgs(size));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnCalibrationPlaneSizeChanged");
			}));
		}
						
		/// <summary>
		/// Passes the enabled flag through unchanged.
		/// </summary>
		void IInteractionServiceCallback.OnWindowsControlEnabledChanged(bool isEnabled)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnWindowsControlEnabledChanged");
				var handler = _winControlEnabledChanged;
				if (handler != null)
				{
					handler(this, new IsEnabledChangedEventArgs(isEnabled));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnWindowsControlEnabledChanged");
			}));
		}

		/// <summary>
		/// The culture arrives as a string and is passed on without parsing.
		/// </summary>
		void IUserProfileServiceCallback.OnCurrentCultureChanged(string culture)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnCurrentCultureChanged");
				var handler = _currentCultureChanged;
				if (handler != null)
				{
					handler(this, new CurrentCultureChangedEventArgs(culture));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnCurrentCultureChanged");
			}));
		}

		/// <summary>
		/// Raised with EventArgs.Empty because the callback carries no data.
		/// </summary>
		void IEyeTrackerServiceCallback.OnCalibrationStarted()
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnCalibrationStarted");
				var handler = _calibrationStarted;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnCalibrationStarted");
			}));
		}

		/// <summary>
		/// Only the X and Y of the point are forwarded; any other data in the timestamped point is
		/// not passed on.
		/// </summary>
		void IEyeTrackerServiceCallback.OnCalibrationMoveToNextPoint(TimestampedPoint newPoint)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnCalibrationMoveToNextPoint");
				var handler = _calibrationMoveToNextPoint;
				if (handler != null)
				{
					handler(this, new CalibrationMoveNextPointEventArgs(newPoint.X, newPoint.Y));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnCalibrationMoveToNextPoint");
			}));
		}

		/// <summary>
		/// Raised with EventArgs.Empty, like OnCalibrationStarted.
		/// </summary>
		void IEyeTrackerServiceCallback.OnCalibrationCalculationStarted()
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnCalibrationCalculationStarted");
				var handler = _calibrationCalculationStarted;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnCalibrationCalculationStarted");
			}));
		}
		/// <summary>
		/// The outcome is passed on as the Common.Data type, without the enum conversion some other
		/// callbacks apply.
		/// </summary>
		void IEyeTrackerServiceCallback.OnCalibrationFinished(Common.Data.CalibrationOperationOutcome outcome)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnCalibrationFinished");
				var handler = _calibrationFinished;
				if (handler != null)
				{
					handler(this, new CalibrationFinishedEventArgs(outcome));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnCalibrationFinished");
			}));
		}

		/// <summary>
		/// The calibration result is also passed on as the Common.Data type.
		/// </summary>
		void IEyeTrackerServiceCallback.OnCalibrationChanged(Common.Data.CalibrationResult result)
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnCalibrationChanged");
				var handler = _calibrationChanged;
				if (handler != null)
				{
					handler(this, new CalibrationChangedEventArgs(result));
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnCalibrationChanged");
			}));
		}

		/// <summary>
		/// Handlers run later on the main thread, so the server may already be gone by the time
		/// they execute.
		/// </summary>
		void IEyeControlServiceCallback.OnServerIsShuttingDown()
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnServerIsShuttingDown");
				var handler = _serverIsShuttingDown;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnServerIsShuttingDown");
			}));
		}

		/// <summary>
		/// Raised with EventArgs.Empty.
		/// </summary>
		void IEyeControlServiceCallback.OnRegisteredClientsChanged()
		{
			MainDispatcher.BeginInvoke((Action)(() =>
			{
				_errorReportingService.LogDebug("TAM-1599: Entering OnRegisteredClientsChanged");
				var handler = _clientsChanged;
				if (handler != null)
				{
					handler(this, EventArgs.Empty);
				}
				_errorReportingService.LogDebug("TAM-1599: Leaving OnRegisteredClientsChanged");
			}));
		}

		#endregion

		/// <summary>
		/// Dispatcher.CheckAccess is true only on the dispatcher's own thread. Every event accessor
		/// calls this first, so the delegate fields and _subscribedEvents are only changed from
		/// that thread.
		/// </summary>
		private void ThrowIfWrongThread()
		{
			if (!MainDispatcher.CheckAccess())
			{
				throw new InvalidOperationException("Method must be called on the main thread.");
			}
		}
	}
}
