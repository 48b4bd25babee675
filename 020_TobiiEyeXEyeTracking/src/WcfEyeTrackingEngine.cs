/*
 * Runs a WCF client for a remote eye tracker as a state machine whose states are registered with
 * enter and exit callbacks in the constructor. StartEngine goes from Initialize to
 * ConnectToEyeTracker, which opens a duplex NetTcp channel to host:port and creates and connects
 * the remote tracker. Then ValidateConfiguration checks the setup and LoadingConfiguration turns
 * the display area into a transformation matrix and reads the tracked eyes. PreparingForTracking
 * picks Tracking or Idle from the enable flag, and EnableEyeTracking and DisableEyeTracking then
 * switch between those two. Gaze data reaches the handler given to ConnectStreams through the
 * callback handler built on each connect, so ConnectStreams must come before the engine connects.
 * Several interface members here do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Timers;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Mathematics;
using Tobii.EyeX.Common.Statistics;
using Tobii.EyeX.Config;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.EyeTracking.StateComponents;
using Tobii.EyeX.EyeTracking.WCFService;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Timer = System.Timers.Timer;

namespace Tobii.EyeX.EyeTracking
{
    /// <summary>
    /// Engine states drive all work: each public call only sets flags or requests a state, and the
    /// enter callbacks do the connecting, validating and loading.
    /// </summary>
    internal class WcfEyeTrackingEngine : StateMachine<EngineState>, IEyeTrackingEngine
    {
        private readonly IConfigurationProvider _configProvider;
        private readonly IStateManager _stateManager;
        private EventHandler<EyeDataEventArgs> _gazeDataReceiver;
        private readonly IConfigApplicationLauncher _configApplicationLauncher;
        private readonly string _host;
        private readonly int _port;

        private bool _configurationChanged;
        private EyeTrackerInfo _eyeTrackerInfo;
        /// <summary>
        /// Set while the display setup application is expected to run, so validation does not
        /// launch it again. It is cleared only when the launch fails.
        /// </summary>
        private bool _isWaitingForSetupDisplay;
        /// <summary>
        /// Last seen duplicated-display state, starting false. HandleDuplicatedMode acts only when
        /// the current value differs from it.
        /// </summary>
        private bool _displayIsDuplicated;

        private bool _isConfiguring;
        /// <summary>
        /// Guards IsConfiguring, so toggling the flag and the state change it requests happen
        /// together.
        /// </summary>
        private readonly object _configuringLock = new object();

        // Configurtion data
        private TrackedEyes _configuredTrackedEyes;
        private Size _screenSizeMM;
        /// <summary>
        /// Built by LoadConfiguration and handed to the callback handler each time Tracking is
        /// entered.
        /// </summary>
        private Matrix _transformationMatrix;
        /// <summary>
        /// Remembered so that PreparingForTracking, which may run long after EnableEyeTracking,
        /// still chooses Tracking.
        /// </summary>
        private bool _isEyeTrackingEnabled;
        private int _frameRate;

        #region IEyeTrackingEngine Members

        private IRemoteEyeTracker _tracker;
        private RemoteEyeTrackerCallbackHandler _callbackHandler;
        private DuplexChannelFactory<IRemoteEyeTracker> _channelFactory;

        #endregion IEyeTrackingEngine Members

        public WcfEyeTrackingEngine(IStateManager stateManager, IConfigApplicationLauncher configApplicationLauncher, IConfigurationProvider configProvider, string host, int port)
        {
            _stateManager = stateManager;
            _configApplicationLauncher = configApplicationLauncher;
            _host = host;
            _port = port;
            _configProvider = configProvider;

            // NotInitialized has no callbacks; states with null exit callbacks need no cleanup
            // when left.
            AddState(EngineState.NotInitialized, null, null);
            AddState(EngineState.Initialize, OnEnterInitialize, null);
            AddState(EngineState.WaitingForDevice, OnEnterWaitingForDevice, null);
            AddState(EngineState.WaitingForConnection, OnEnterWaitingForConnection, OnExitWaitingForConnection);
            AddState(EngineState.ConnectToEyeTracker, OnEnterConnectToEyeTracker, null);
            AddState(EngineState.ValidateConfiguration, OnEnterValidateConfiguration, null);
            AddState(EngineState.WaitingForValidConfiguration, OnEnterWaitingForConfiguration, null);
            AddState(EngineState.LoadingConfiguration, OnEnterLoadConfiguration, null);
            AddState(EngineState.PreparingForTracking, OnEnterPrepareTracking, null);
            AddState(EngineState.Idle, OnEnterIdle, null);
            AddState(EngineState.Tracking, OnEnterTracking, OnExitTracking);
            AddState(EngineState.ConnectionError, OnEnterConnectionError, null);
            AddState(EngineState.Strobe, OnEnterStrobe, null);
            AddState(EngineState.Configuring, OnEnterConfiguring, OnExitConfiguring);

            // A fixed list: gaze is active and enabled, presence is unavailable and disabled. No
            // shown code changes it.
            Capabilities = new List<Capability>
            {
                new Capability() {Id = StreamTypeBits.Gaze, Availability = Availability.Active, Enabled = true},
                new Capability() {Id = StreamTypeBits.Presence, Availability = Availability.Unavailable, Enabled = false}
            };
            // Raised inside the constructor, before any caller outside it could have subscribed.
            CapabilitiesChanged.Raise(this, Capabilities);
        }


        public EngineState CurrentEngineState
        {
            get { return CurrentState; }
        }

        public bool IsConfiguring
        {
            get { return _isConfiguring; }
            set
            {
                lock (_configuringLock)
                {
                    // Only a real change requests a state, so setting the same value twice does
                    // nothing.
                    if (value != _isConfiguring)
                    {
                        _isConfiguring = value;

                        if (_isConfiguring)
                        {
                            GotoState(EngineState.Configuring);
                        }
                        else
                        {
                            // Leaving configuring mode re-runs validation, because the
                            // configuration may have been changed meanwhile.
                            GotoState(EngineState.ValidateConfiguration);
                        }
                    }
                }
            }
        }

        #region IEyeTrackingEngine Members

        public ConfigurationStatus ConfigurationStatus { get; private set; }
        
        public event EventHandler<ConfigurationStatus> ConfigurationStatusChanged;
        public event EventHandler<EyeTrackerInfo> EyeTrackerInfoChanged;
        public event EventHandler<IEnumerable<Capability>> CapabilitiesChanged;

        public EyeTrackerInfo EyeTrackerInfo { get; private set; }

        public IEnumerable<Capability> Capabilities { get; private set; }

        public void StartEngine()
        {
            GotoState(EngineState.Initialize);
        }

        public void StartEngine(ITrackerComponent component)
        {
            // The component is ignored; this overload behaves the same as StartEngine().
            StartEngine();
        }

        public void RestartEngine(ITrackerComponent component)
        {
        }

        public void EnableEyeTracking()
        {
            StatisticRecorder.Record("eyetracking.enabled");
            _isEyeTrackingEnabled = true;
            // Goes to Tracking right away only when the engine is prepared and idle; otherwise
            // PreparingForTracking picks Tracking later.
            if (CurrentState == EngineState.Idle)
            {
                GotoState(EngineState.Tracking);
            }
        }

        public void DisableEyeTracking()
        {
            StatisticRecorder.Record("eyetracking.disabled");
            // Clears the flag and leaves a running Tracking state for Idle.
            _isEyeTrackingEnabled = false;
            if (CurrentState == EngineState.Tracking)
            {
                GotoState(EngineState.Idle);
            }
        }

        public void SuspendEyeTracking() {}

        public void StartStream(StreamTypeBits streamType)
        {
            this.LogWarning("StartStream not implemented in WcfEyeTrackingEngine");
        }

        public void StopStream(StreamTypeBits streamType)
        {
            this.LogWarning("StopStream not implemented in WcfEyeTrackingEngine");
        }

        public void ActivateMode(DeviceMode deviceMode) {}
        public void DeactivateMode(DeviceMode deviceMode) {}

        public void SetFrameRate(int frameRate)
        {
            _frameRate = frameRate;
        }

        public void ConnectStreams(EventHandler<EyeDataEventArgs> engineGazeData, EventHandler<RawPresenceDataEventArgs> engineRawPresenceData)
        {
            // Only the gaze handler is kept; the presence handler is dropped. The callback handler
            // gets this delegate when it is created, so a later call has no effect until the next
            // connect.
            _gazeDataReceiver = engineGazeData;
        }

        #endregion IEyeTrackingEngine Members

        private void OnEnterInitialize()
        {
            // Initialize has no work of its own and passes straight on to connecting.
            GotoState(EngineState.ConnectToEyeTracker);
        }

        private void ConfigProviderOnDisplaySettingsChanged(object sender, EventArgs e)
        {
        }

        private void ConfigProviderOnConfigurationChanged(object sender, EventArgs e)
        {
        }


        private void OnEnterWaitingForDevice()
        {
            // The tracker info is reset to an empty value before reconnecting, because the
            // previous tracker is gone.
            EyeTrackerInfo = new EyeTrackerInfo();
            GotoState(EngineState.WaitingForConnection);
        }

        private void OnEnterWaitingForConnection()
        {
            // Tracker disappeared, clean up the previous one
            DisposeEyeTracker();
            // Immediately retries the connection.
            OnTrackerFound();
        }

        private void OnExitWaitingForConnection()
        {
            // Not implemented OnExitWaitingForConnection
        }

        private void OnTrackerFound()
        {
            GotoState(EngineState.ConnectToEyeTracker);
        }

        private void OnEnterConnectToEyeTracker()
        {
            // Check so that there is a connection url in the configuration
            if (_configProvider.GetDefaultEyeTrackerUrl() == null)
            {
                GotoState(EngineState.ConnectionError);
                return;
            }

            // Drops any previous proxy and channel factory before building new ones.
            DisposeEyeTracker();

            // The handler reads the tracked-eye setting when it needs it, so the one that a later
            // LoadConfiguration reads is the one it applies.
            _callbackHandler = new RemoteEyeTrackerCallbackHandler(_gazeDataReceiver, () => _configuredTrackedEyes, delegate(EyeTrackerInfo info) { EyeTrackerInfo = info; });

            var context = new InstanceContext(_callbackHandler);
            // No transport security and no client credentials are used on this binding.
            var netTcpBinding = new NetTcpBinding
            {
                Security =
                {
                    Mode = SecurityMode.None,
                    Transport = {ClientCredentialType = TcpClientCredentialType.None}
                }
            };

            var endpoint = new EndpointAddress(string.Format("{0}:{1}/RemoteEyeTrackerDeviceService", _host, _port));

            var channel = new DuplexChannelFactory<IRemoteEyeTracker>(context, netTcpBinding, endpoint);
            _channelFactory = channel;

            _tracker = channel.CreateChannel();

            try
            {
                // Exceptions from these two calls are swallowed, so Connect is still attempted. An
                // exception from Connect itself is not caught here.
                _tracker.CreateEyeTracker(null);
                _tracker.BeginDeviceEventLoop();
            }
            catch (Exception)
            {
                // Don't know why, but sometimes we get an exception from BeginDeviceEventLoop()...
            }
            EyeXInternalErrorCode err = _tracker.Connect();
            if (err != EyeXInternalErrorCode.Success)
            {
                this.LogWarning("EyeTrackingEngine: Connect failed: " + err);
                // A Connect error code leaves the engine in ConnectionError rather than retrying.
                GotoState(EngineState.ConnectionError);
                return;
            }

            // the engine will start to receive data after enabling eye tracking. Going to this state is simply for initializing 
            GotoState(IsConfiguring ? EngineState.Configuring : EngineState.ValidateConfiguration);
        }

        private void OnEnterValidateConfiguration()
        {
            // Cleared at every validation.
            _configurationChanged = false;
                
            var newConfigurationStatus = _configProvider.Validate();

            // If on a built in tracker system, run setup display app if display is not set up correctly
            if (!EyeTrackerInfo.IsXConfigWritable
                && (newConfigurationStatus == ConfigurationStatus.DisplayAreaSizeAndPositionNullOrZero || newConfigurationStatus == ConfigurationStatus.InvalidMonitorConfiguration))
            {
                // Don't restart it repeatedly
                if (_isWaitingForSetupDisplay)
                {
                    // While setup is pending, validation returns without any transition, so the
                    // engine stays in ValidateConfiguration until it is entered again.
                    return;
                }
                else
                {
                    _isWaitingForSetupDisplay = true;
                }

                if (!_configApplicationLauncher.TryLaunch(ConfigApplicationId.DisplaySetup, ""))
                {
                    this.LogInfo("Launching setup display for built in tracker failed");
                    _isWaitingForSetupDisplay = false;
                    // A failed launch clears the flag so a later validation can try again.
                    GotoState(EngineState.Error);
                }
                this.LogInfo("Wait for display setup of built in tracker to finish");
                return;
            }

            // Special handling of invalid monitor configuration
            if (newConfigurationStatus == ConfigurationStatus.InvalidMonitorConfiguration)
            {
                // With exactly one usable monitor it is written into the configuration, and the
                // status is validated again with that mapping.
                if (TryHandleInvalidMonitorConfiguration())
                {
                    newConfigurationStatus = _configProvider.Validate();
                }
                else
                {
                    // Otherwise the monitors are only logged, and the status stays
                    // InvalidMonitorConfiguration, which leads to WaitingForValidConfiguration.
                    LogAvailableMonitors();
                }
            }

            ConfigurationStatus = newConfigurationStatus;

            if (ConfigurationStatus == ConfigurationStatus.Valid)
            {
                // Black-bar mode is synced with display duplication only once the configuration is
                // valid, before it is loaded.
                HandleDuplicatedMode();
                GotoState(EngineState.LoadingConfiguration);
            }
            else if (ConfigurationStatus == ConfigurationStatus.TobiiServiceNotRunning)
            {
                GotoState(EngineState.Error);
            }
            else
            {
                this.LogInfo("EyeTrackingEngine: Validating configuration failed: " + ConfigurationStatus);
                GotoState(EngineState.WaitingForValidConfiguration);
            }
        }

        private void OnEnterConfiguring()
        {
            // Not implemented OnEnterConfiguring
        }

        private void OnExitConfiguring()
        {
            // Not implemented OnExitConfiguring
        }

        private void OnEnterWaitingForConfiguration()
        {
            // Not implemented OnEnterWaitingForConfiguration
        }

        private void OnEnterLoadConfiguration()
        {
            ConfigurationStatus status = ConfigurationStatus.Valid;

            try
            {
                // Only TobiiConfigurationException is turned into a status; any other exception
                // leaves this callback.
                LoadConfiguration();
            }
            catch (TobiiConfigurationException exception)
            {
                this.LogWarning("EyeTrackingEngine: Failed to load configuration with configuration status " + exception.ConfigurationStatus);
                status = exception.ConfigurationStatus;
            }

            if (status != ConfigurationStatus.Valid)
            {
                GotoState(EngineState.WaitingForValidConfiguration);
            }
            else
            {
                GotoState(EngineState.PreparingForTracking);
            }
        }

        private void OnEnterPrepareTracking()
        {
            // No prepare needed
            GotoState(_isEyeTrackingEnabled ? EngineState.Tracking : EngineState.Idle);
        }

        private void OnEnterIdle()
        {
            // Not implemented OnEnterIdle
        }

        private void OnEnterTracking()
        {
            // The matrix from the latest LoadConfiguration reaches the callback handler before
            // tracking starts.
            _callbackHandler.SetupTransformationMatrix(_transformationMatrix);
            EyeXInternalErrorCode err = _tracker.StartTracking();
            if (err != EyeXInternalErrorCode.Success)
            {
                this.LogWarning("EyeTrackingEngine: Start tracking failed: " + err);
                // A failed start leads through WaitingForDevice and WaitingForConnection, which
                // dispose the tracker and go back to ConnectToEyeTracker for a full reconnect.
                GotoState(EngineState.WaitingForDevice);
            }
        }

        private void OnExitTracking()
        {
            // Runs whenever Tracking is left, for example to Idle on disable or to Configuring. A
            // failure is only logged, so the state change still goes ahead.
            EyeXInternalErrorCode err = _tracker.StopTracking();
            if (err != EyeXInternalErrorCode.Success)
            {
                this.LogWarning("EyeTrackingEngine: Stop tracking failed: " + err);
            }
        }

        private void OnEnterConnectionError()
        {
            // Not implemented OnEnterConnectionError
        }

        private void OnEnterStrobe()
        {
            // Not implemented OnEnterStrobe
        }

        private void DisposeEyeTracker()
        {
            if (_tracker != null)
            {
                // The remote tracker is disconnected and its event loop ended before the proxy is
                // disposed. The factory is then aborted, which closes it at once without a
                // graceful shutdown.
                _tracker.Disconnect();
                _tracker.EndDeviceEventLoop();
                _tracker.Dispose();
                _tracker = null;
            }
            if (_channelFactory != null)
            {
                _channelFactory.Abort();
                _channelFactory = null;
            }
        }

        private void HandleDuplicatedMode()
        {
            bool oldDisplayIsDuplicated = _displayIsDuplicated;
            bool newDisplayIsDuplicated = _configProvider.GetCurrentDisplayDeviceIsDuplicated();

            if (newDisplayIsDuplicated == oldDisplayIsDuplicated)
            {
                return;
            }

            _displayIsDuplicated = newDisplayIsDuplicated;
            // Black bars are turned on exactly when the display is duplicated; the write goes
            // through InvokeWithIgnoredConfigurationUpdates.
            InvokeWithIgnoredConfigurationUpdates(() => _configProvider.SetBlackBarsActive(_displayIsDuplicated));
        }

        private bool TryHandleInvalidMonitorConfiguration()
        {
            IEnumerable<PhysicalMonitorInstanceId> availableMonitorInstances = _configProvider.GetAvailableAndMappedMonitors();

            if (availableMonitorInstances == null)
            {
                return false;
            }

            // The array is reused when the provider already returned one, so the sequence is not
            // enumerated twice.
            PhysicalMonitorInstanceId[] arrayAvailableMonitorInstances = availableMonitorInstances as PhysicalMonitorInstanceId[] ?? availableMonitorInstances.ToArray();
            // Zero or several monitors give no safe default, so only exactly one is accepted.
            if (arrayAvailableMonitorInstances.Count() != 1)
            {
                return false;
            }

            PhysicalMonitorInstanceId monitorInstanceId = arrayAvailableMonitorInstances.First();
            this.LogInfo("EyeTrackingEngine: Default to use the one and only available and mapped monitor: " + monitorInstanceId);
            // Maps that monitor to the default eye tracker URL.
            InvokeWithIgnoredConfigurationUpdates(() => _configProvider.SetPhysicalMonitorInstanceId(_configProvider.GetDefaultEyeTrackerUrl(), monitorInstanceId));
            return true;
        }

        private void InvokeWithIgnoredConfigurationUpdates(Action action)
        {
            // ConfigProviderOnConfigurationChanged is detached while the action writes, so the
            // engine's own write does not reach it.
            _configProvider.ConfigurationChanged -= ConfigProviderOnConfigurationChanged;
            action();
            _configProvider.ConfigurationChanged += ConfigProviderOnConfigurationChanged;
        }

        private void LogAvailableMonitors()
        {
            string logString = "EyeTrackingEngine: Available display devices and monitors: ";

            foreach (string displayDevice in _configProvider.GetAvailableDisplayDevices())
            {
                logString += "\n Display Device: " + displayDevice + " Monitors: ";
                // Appends each monitor id followed by ", ": monitors A and B give "... Monitors:
                // A, B, ".
                logString = _configProvider.GetAvailableMonitors(displayDevice).Aggregate(logString, (current, monitor) => current + (monitor.InstanceId + ", "));
            }

            this.LogInfo(logString);
        }

        private void LoadConfiguration()
        {
            string currentUserProfile = _configProvider.GetCurrentUserProfile();
            Uri defaultEyeTrackerUrl = _configProvider.GetDefaultEyeTrackerUrl();

            if (currentUserProfile == null)
            {
                // A missing user profile is reported as MissingTrackedEye, because the tracked eye
                // is read per profile.
                throw new TobiiConfigurationException(ConfigurationStatus.MissingTrackedEye);
            }

            var displayArea = _configProvider.GetDisplayArea(defaultEyeTrackerUrl);
            if (displayArea == null || displayArea.Equals(Parallelogram3.Empty))
            {
                // Either exception leads OnEnterLoadConfiguration to WaitingForValidConfiguration.
                throw new TobiiConfigurationException(ConfigurationStatus.DisplayAreaSizeAndPositionNullOrZero);
            }
            _configuredTrackedEyes = _configProvider.GetTrackedEye(currentUserProfile);

            // The centre of the TopRight–BottomLeft diagonal is the display centre, and the minus
            // sign moves it to the origin. TopRight (250,150,0) and BottomLeft (-150,-50,0) sum to
            // (100,100,0), so the translation is (-50,-50,0).
            Vector3 translation = -(displayArea.TopRight + displayArea.BottomLeft) / 2;
            _screenSizeMM = displayArea.GetSize();
            _transformationMatrix = CreateTransformationMatrixFromDisplayArea(displayArea, translation, _screenSizeMM);
        }

        /// <summary>
        /// Creates a transformation matrix given a display area and the screen size.
        /// This is basically a way to calculate the inverse of the PlaneBasis matrix. The PlaneBasis matrix is calculated by
        /// multiplying the transformation matrix with the screen size.
        /// </summary>
        /// <param name="displayArea">The points representing the 3D surface of the screen.</param>
        /// <param name="translation">Translation from screen origin to 3D surface origin.</param>
        /// <param name="screenArea">The screen area in mm.</param>
        /// <returns>The transformation matrix.</returns>
        public static Matrix CreateTransformationMatrixFromDisplayArea(Parallelogram3 displayArea, Vector3 translation, Size screenArea)
        {
            Vector3 a = displayArea.TopLeft + translation;
            Vector3 b = displayArea.TopRight + translation;
            // After translation, a and b are the top corners relative to the display centre, so o
            // runs from the centre to the middle of the top edge. For TopLeft (-200,150,0) and
            // TopRight (200,150,0), o = (0,150,0).
            Vector3 o = (b + a)/2;
            Vector3 u = -a;
            // u = -a, so v = (b - a)/2, half the top edge: (200,0,0) in the example.
            Vector3 v = (b + u)/2;

            // A normal to the display plane whose length is |v|·|o| when they are perpendicular:
            // (200,0,0)×(0,150,0) = (0,0,30000).
            Vector3 z = Vector3.Cross(v, o);

            // An arbitrary point with known coordinates in the "image space"
            var wp = new Vector3(0, screenArea.Height/2, 0);
            // An arbitrary point with known coordinates in the "unit space" consistent with wp
            var up = new Vector3(screenArea.Width/2, 0, 0);

            // For a 400 by 300 screen, up = (200,0,0) and wp = (0,150,0), so x = (0,0,30000),
            // matching z in the example.
            Vector3 x = Vector3.Cross(up, wp);

            // Scale each axis of the plane basis
            Vector3 i = new Vector3(v.X / up.X, v.Y / up.X, v.Z / up.X);
            Vector3 j = new Vector3(o.X / wp.Y, o.Y / wp.Y, o.Z / wp.Y);
            Vector3 k = new Vector3(z.X / x.Z, z.Y / x.Z, z.Z / x.Z);

            // Invert the basis made up of i, j and k using cross products and the determinant.
            Vector3 x2 = Vector3.Cross(j, k);
            Vector3 y2 = Vector3.Cross(k, i);
            Vector3 z2 = Vector3.Cross(i, j);

            double determinant = Vector3.Dot(i, x2);
            x2 = x2 / determinant;
            y2 = y2 / determinant;
            z2 = z2 / determinant;


            // Create matrix for translation.
            Matrix mat1 = Matrix.Identity;
            // Row4 holds the translation, so a point used as the row vector [p,1] is moved by it
            // first.
            mat1.Row4 = new Vector4(translation, 1);

            Matrix mat2 = new Matrix
            {
                Column1 = new Vector4(x2, 0),
                Column2 = new Vector4(y2, 0),
                Column3 = new Vector4(z2, 0),
                Column4 = new Vector4(0, 0, 0, 1)
            };

            // Translation is applied first, then the inverse basis. In the centred 400 by 300
            // example both parts are the identity, so the result is the identity matrix.
            return mat1 * mat2;
        }
    }
}
