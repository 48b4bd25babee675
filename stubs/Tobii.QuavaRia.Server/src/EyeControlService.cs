// Part of the replacement for the Tec server program: the service its clients call (IEyeControlService of
// part 149). Clients, client settings, server settings and user profiles live in memory for as long as the
// server runs; gaze and calibration come from the eye tracker (StreamDevice); events reach the clients that
// subscribed to them through SubscriptionService. The server's windows (track status, licence manager,
// tracker browser, keyboard) do not exist here: showing them changes only the state the clients can read.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows;
using Tobii.QuavaRia.Common;
using Tobii.QuavaRia.Common.Data;
using Tobii.QuavaRia.Common.ServiceBase;
using Tobii.QuavaRia.Common.ServiceContracts;
using Tobii.QuavaRia.Common.Settings;
using Tobii.StreamEngine;

namespace Tobii.QuavaRia.Server
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class EyeControlService : SubscriptionService<IEyeControlServiceCallback, EyeControlServiceEventId>, IEyeControlService
    {
        public const string DefaultUserProfileName = "Default";

        private readonly object _sync = new object();
        private readonly Size _desktopSize;
        private readonly StreamDevice _device;
        private readonly Dictionary<string, string> _clients = new Dictionary<string, string>();
        private readonly Dictionary<string, ClientSettings> _clientSettings = new Dictionary<string, ClientSettings>();
        private readonly Dictionary<string, Profile> _profiles = new Dictionary<string, Profile>();
        private ServerSettings _serverSettings = new ServerSettings();
        private string _currentProfileName = DefaultUserProfileName;
        private string _currentCulture = "en-US";
        private InteractionMode _interactionMode = InteractionMode.On;
        private bool _isWindowsControlEnabled;
        private bool _isTrackStatusVisible;
        private Point? _currentCoordinate;
        private CalibrationResult _currentCalibration = CalibrationResult.Empty;
        private Thread _calibration;
        private readonly AutoResetEvent _calibrationStep = new AutoResetEvent(false);
        private volatile bool _calibrationInterrupted;

        /// <summary>
        /// A server for the desktop of the given size in pixels, with gaze from the device (none without one).
        /// </summary>
        public EyeControlService(StreamDevice device, Size desktopSize)
            : base(new Common.Logging.ErrorReportingService())
        {
            _device = device;
            _desktopSize = desktopSize;
            _profiles.Add(DefaultUserProfileName, new Profile(new UserProfile()));
            if (_device != null)
            {
                _device.GazePoint += OnGazePoint;
                _device.GazeData += OnGazeData;
                _device.ConnectionChanged += connected => FireEvent(EyeControlServiceEventId.ConnectionStateChanged, connected);
            }
        }

        #region Clients

        /// <summary>
        /// The server can verify no authorization code, so a client that brings one is refused; clients
        /// that register without one are accepted.
        /// </summary>
        public void Register(int processId, string clientName, string authorizationCode)
        {
            if (!string.IsNullOrEmpty(authorizationCode))
            {
                throw Fault(ServiceFault.AuthorizationFailed, "The authorization code of client '" + clientName + "' could not be verified.");
            }

            var session = OperationContext.Current.SessionId;
            lock (_sync)
            {
                _clients[session] = clientName;
                if (!_clientSettings.ContainsKey(clientName))
                {
                    _clientSettings.Add(clientName, new ClientSettings());
                }
            }

            var channel = OperationContext.Current.Channel;
            channel.Closed += (sender, e) => RemoveClient(session);
            channel.Faulted += (sender, e) => RemoveClient(session);

            FireEvent(EyeControlServiceEventId.RegisteredClientsChanged);
        }

        public ReadOnlyCollection<string> RegisteredClients
        {
            get { lock (_sync) return _clients.Values.Distinct().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<string> PubliclyVisibleClients
        {
            get { lock (_sync) return _clients.Values.Distinct().Where(c => _clientSettings[c].PubliclyVisible).ToList().AsReadOnly(); }
        }

        /// <summary>
        /// The replacement asks its clients about no points, so how they want them processed changes nothing.
        /// </summary>
        public void SetOffWindowProcessingMode(bool enabled)
        {
        }

        public string CurrentCulture
        {
            get { return _currentCulture; }
            set
            {
                _currentCulture = value;
                FireEvent(EyeControlServiceEventId.CurrentCultureChanged, value);
            }
        }

        /// <summary>
        /// Tells every subscribed client that the server goes away.
        /// </summary>
        public void ShutDown()
        {
            FireEvent(EyeControlServiceEventId.ServerIsShuttingDown);
        }

        private void RemoveClient(string session)
        {
            bool removed;
            lock (_sync) removed = _clients.Remove(session);
            if (removed)
            {
                FireEvent(EyeControlServiceEventId.RegisteredClientsChanged);
            }
        }

        private string CallingClient
        {
            get
            {
                string clientName;
                lock (_sync)
                {
                    if (_clients.TryGetValue(OperationContext.Current.SessionId, out clientName))
                    {
                        return clientName;
                    }
                }

                throw Fault(ServiceFault.AuthorizationRequired, "The client must register first.");
            }
        }

        #endregion

        #region Settings

        public ClientSettings GetClientSettings(string clientName)
        {
            lock (_sync)
            {
                ClientSettings settings;
                return _clientSettings.TryGetValue(clientName, out settings) ? settings : new ClientSettings();
            }
        }

        public void UpdateClientSettings(string clientName, ClientSettings settings)
        {
            lock (_sync) _clientSettings[clientName] = settings;
            FireEvent(EyeControlServiceEventId.ClientSettingsChanged, clientName, settings);
        }

        public ServerSettings GetServerSettings()
        {
            return _serverSettings;
        }

        public void UpdateServerSettings(ServerSettings settings)
        {
            _serverSettings = settings;
            FireEvent(EyeControlServiceEventId.ServerSettingsChanged, settings);
        }

        #endregion

        #region User profiles

        public ReadOnlyCollection<string> UserProfileNames
        {
            get { lock (_sync) return _profiles.Keys.ToList().AsReadOnly(); }
        }

        public string CurrentUserProfileName
        {
            get { return _currentProfileName; }
            set
            {
                lock (_sync)
                {
                    GetProfile(value);
                    _currentProfileName = value;
                }

                FireEvent(EyeControlServiceEventId.UserProfileSwitched, value);
                FireEvent(EyeControlServiceEventId.TrackedEyeChanged, TrackedEye);
            }
        }

        public UserProfile CurrentUserProfile
        {
            get { lock (_sync) return GetProfile(_currentProfileName).Settings; }
        }

        public UserProfile AddUserProfile(string userProfileName, string basedOnProfile)
        {
            Profile profile;
            lock (_sync)
            {
                if (_profiles.ContainsKey(userProfileName))
                {
                    throw Fault(ServiceFault.UserProfileAlreadyExists, "The user profile '" + userProfileName + "' already exists.");
                }

                var basis = string.IsNullOrEmpty(basedOnProfile) ? new UserProfile() : (UserProfile)GetProfile(basedOnProfile).Settings.Clone();
                profile = new Profile(basis);
                _profiles.Add(userProfileName, profile);
            }

            FireEvent(EyeControlServiceEventId.ProfileChanged, userProfileName, UserProfileChangeType.Added);
            return profile.Settings;
        }

        public void RemoveUserProfile(string userProfileName)
        {
            lock (_sync)
            {
                GetProfile(userProfileName);
                if (userProfileName == DefaultUserProfileName)
                {
                    throw Fault(ServiceFault.CannotRemoveDefaultUserProfile, "The default user profile cannot be removed.");
                }

                if (userProfileName == _currentProfileName)
                {
                    throw Fault(ServiceFault.CannotRemoveCurrentUserProfile, "The current user profile cannot be removed.");
                }

                _profiles.Remove(userProfileName);
            }

            FireEvent(EyeControlServiceEventId.ProfileChanged, userProfileName, UserProfileChangeType.Removed);
        }

        public UserProfile GetUserProfile(string userProfileName)
        {
            lock (_sync) return GetProfile(userProfileName).Settings;
        }

        public void UpdateUserProfile(string userProfileName, UserProfile settings)
        {
            lock (_sync) GetProfile(userProfileName).Settings = settings;
            FireEvent(EyeControlServiceEventId.ProfileChanged, userProfileName, UserProfileChangeType.Modified);
            if (userProfileName == _currentProfileName)
            {
                FireEvent(EyeControlServiceEventId.TrackedEyeChanged, TrackedEye);
            }
        }

        public InteractionSettings GetClientInteractionSettings(string userProfileName, string clientName)
        {
            lock (_sync)
            {
                InteractionSettings settings;
                return GetProfile(userProfileName).ClientInteractionSettings.TryGetValue(clientName, out settings) ? settings : new InteractionSettings();
            }
        }

        public void UpdateClientInteractionSettings(string userProfileName, string clientName, InteractionSettings settings)
        {
            lock (_sync) GetProfile(userProfileName).ClientInteractionSettings[clientName] = settings;
            FireEvent(EyeControlServiceEventId.ClientInteractionSettingsChanged, userProfileName, clientName);
        }

        /// <summary>
        /// The property store of the calling client in the profile.
        /// </summary>
        public ClientPropertyCollection GetClientPropertyStore(string userProfileName)
        {
            var clientName = CallingClient;
            lock (_sync)
            {
                ClientPropertyCollection properties;
                return GetProfile(userProfileName).ClientProperties.TryGetValue(clientName, out properties) ? properties : new ClientPropertyCollection();
            }
        }

        public void UpdateClientPropertyStore(string userProfileName, ClientPropertyCollection properties)
        {
            var clientName = CallingClient;
            lock (_sync) GetProfile(userProfileName).ClientProperties[clientName] = properties;
            FireEvent(EyeControlServiceEventId.ClientPropertyStoreChanged, userProfileName, clientName);
        }

        private Profile GetProfile(string userProfileName)
        {
            Profile profile;
            if (userProfileName == null || !_profiles.TryGetValue(userProfileName, out profile))
            {
                throw Fault(ServiceFault.NoSuchUserProfile, "There is no user profile '" + userProfileName + "'.");
            }

            return profile;
        }

        #endregion

        #region Interaction

        public InteractionMode InteractionMode
        {
            get { return _interactionMode; }
            set
            {
                _interactionMode = value;
                FireEvent(EyeControlServiceEventId.InteractionModeChanged, value);
            }
        }

        public bool IsWindowsControlEnabled
        {
            get { return _isWindowsControlEnabled; }
            set
            {
                _isWindowsControlEnabled = value;
                FireEvent(EyeControlServiceEventId.WindowsControlEnabledChanged, value);
            }
        }

        // The keyboard, the licence manager and the tracker browser are windows of the real server.

        public void ShowKeyboard(WindowsControlKeyboardDockSide? dock, bool enterCloses)
        {
        }

        public void HideKeyboard()
        {
        }

        public void ShowLicenseManager(bool showActivationKey)
        {
        }

        public void BringWindowToTop()
        {
        }

        #endregion

        #region Eye tracker and gaze

        public EyeTrackerInfo EyeTrackerInfo
        {
            get
            {
                return _device == null
                    ? new EyeTrackerInfo()
                    : new EyeTrackerInfo(_device.Info.serial_number, _device.Info.model, _device.Info.model, _device.Info.firmware_version, 400, 800, false);
            }
        }

        public bool IsEyeTrackerAvailable
        {
            get { return _device != null; }
        }

        public bool IsEyeTrackerConnected
        {
            get { return _device != null && _device.IsConnected; }
        }

        public Point CurrentCoordinate
        {
            get
            {
                var coordinate = _currentCoordinate;
                if (coordinate == null)
                {
                    throw Fault(ServiceFault.UnhandledException, "No gaze point has been received.");
                }

                return coordinate.Value;
            }
        }

        public Eye TrackedEye
        {
            get { lock (_sync) return (Eye)(int)GetProfile(_currentProfileName).Settings.TrackedEye; }
        }

        public Size CalibrationPlaneSize
        {
            get
            {
                if (_device == null)
                {
                    return Size.Empty;
                }

                var area = _device.DisplayArea;
                return new Size(Distance(area.top_left_mm_xyz, area.top_right_mm_xyz), Distance(area.top_left_mm_xyz, area.bottom_left_mm_xyz));
            }
        }

        public void SetCalibrationPlane(CalibPlaneParameters calibPlaneParameters)
        {
            _device.SetDisplay((float)calibPlaneParameters.ScreenSize.Width, (float)calibPlaneParameters.ScreenSize.Height, (float)calibPlaneParameters.MountOffsetX);
            FireEvent(EyeControlServiceEventId.CalibrationPlaneSizeChanged, CalibrationPlaneSize);
        }

        public void ShowEyeTrackerBrowser()
        {
        }

        public bool CanUpgradeFirmware
        {
            get { return false; }
        }

        public bool IsFirmwareUpgradeInProgress
        {
            get { return false; }
        }

        public void BeginFirmwareUpgrade(string firmwareFilePath)
        {
            FireEvent(EyeControlServiceEventId.FirmwareUpgradeEnded, FirmwareUpgradeResult.Error);
        }

        public bool IsTrackStatusVisible
        {
            get { return _isTrackStatusVisible; }
        }

        public void ShowTrackStatus()
        {
            SetTrackStatusVisible(true);
        }

        public void ShowTrackStatusWith(TrackStatusSettings settings)
        {
            SetTrackStatusVisible(true);
        }

        public void ShowTrackStatusAt(Point location, Size size)
        {
            SetTrackStatusVisible(true);
        }

        public void HideTrackStatus()
        {
            SetTrackStatusVisible(false);
        }

        private void SetTrackStatusVisible(bool visible)
        {
            _isTrackStatusVisible = visible;
            FireEvent(EyeControlServiceEventId.TrackStatusVisibilityChanged, visible);
        }

        private void OnGazePoint(tobii_gaze_point_t point)
        {
            var coordinate = ToDesktop(point.position);
            _currentCoordinate = coordinate;
            FireEvent(EyeControlServiceEventId.GazeData, new TimestampedPoint(coordinate, (ulong)point.timestamp_us));
        }

        private void OnGazeData(tobii_gaze_data_t data)
        {
            FireEvent(EyeControlServiceEventId.RawGazeData, new RawGazeDataItem(new GazeDataItem(data, ToDesktop)));
        }

        private Point ToDesktop(TobiiVector2 normalized)
        {
            return new Point(normalized.x * _desktopSize.Width, normalized.y * _desktopSize.Height);
        }

        private static double Distance(TobiiVector3 a, TobiiVector3 b)
        {
            return Math.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y) + (a.z - b.z) * (a.z - b.z));
        }

        #endregion

        #region Calibration

        public CalibrationResult CurrentCalibration
        {
            get { return _currentCalibration; }
        }

        public bool IsCalibrating
        {
            get { return _calibration != null; }
        }

        public string CurrentCalibrationFirmwareVersion
        {
            get { return _device != null && _device.RetrieveCalibration() != null ? _device.Info.firmware_version : string.Empty; }
        }

        /// <summary>
        /// Shows the pattern's points one after the other over the calibration area and collects data at
        /// each; with manual stepping the next point waits for StepCalibration.
        /// </summary>
        public void Calibrate(CalibrationSettings settings)
        {
            StartCalibration(settings, PatternPoints(settings), true);
        }

        public void RecalibrateWithSettings(CalibrationSettings settings, IEnumerable<Point> targetPointsForRecalibration)
        {
            StartCalibration(settings, targetPointsForRecalibration.ToList(), false);
        }

        public void Recalibrate(IEnumerable<Point> targetPointsForRecalibration)
        {
            StartCalibration(null, targetPointsForRecalibration.ToList(), false);
        }

        public void RemoveCalibrationPoints(IEnumerable<Point> targetPointsToBeRemoved)
        {
            var points = targetPointsToBeRemoved.ToList();
            if (points.Any(p => !_currentCalibration.CalibPoints.Contains(p)))
            {
                throw Fault(ServiceFault.UnhandledException, "Only points of the current calibration can be removed.");
            }

            _device.StartCalibration(false);
            points.ForEach(p => _device.DiscardCalibrationPoint((float)(p.X / _desktopSize.Width), (float)(p.Y / _desktopSize.Height)));
            var computed = _device.ComputeAndApplyCalibration();
            _device.StopCalibration();
            SetCalibration(computed ? _currentCalibration.CalibPoints.Except(points).ToList() : new List<Point>());
        }

        public void InterruptCalibration()
        {
            _calibrationInterrupted = true;
            _calibrationStep.Set();
        }

        public void StepCalibration()
        {
            _calibrationStep.Set();
        }

        public void SaveCalibrationToFile(string filePath)
        {
            File.WriteAllBytes(filePath, _device.RetrieveCalibration());
        }

        public void LoadCalibrationFromFile(string filePath)
        {
            _device.ApplyCalibration(File.ReadAllBytes(filePath));
        }

        public void SaveCalibrationToUserProfile(string userProfileName)
        {
            lock (_sync)
            {
                var profile = GetProfile(userProfileName);
                profile.Calibration = _device.RetrieveCalibration();
                profile.CalibrationResult = _currentCalibration;
            }
        }

        public void LoadCalibrationFromUserProfile(string userProfileName)
        {
            Profile profile;
            lock (_sync) profile = GetProfile(userProfileName);
            if (profile.Calibration != null)
            {
                _device.ApplyCalibration(profile.Calibration);
                SetCalibration(profile.CalibrationResult.CalibPoints);
            }
        }

        private void StartCalibration(CalibrationSettings settings, List<Point> points, bool clear)
        {
            lock (_sync)
            {
                if (_calibration != null || _device == null)
                {
                    return;
                }

                _calibrationInterrupted = false;
                _calibrationStep.Reset();
                _calibration = new Thread(() => RunCalibration(settings != null && settings.UseManualStepping, points, clear)) { IsBackground = true };
                _calibration.Start();
            }
        }

        private void RunCalibration(bool manualStepping, List<Point> points, bool clear)
        {
            FireEvent(EyeControlServiceEventId.CalibrationStarted);
            _device.StartCalibration(clear);
            foreach (var point in points)
            {
                FireEvent(EyeControlServiceEventId.CalibrationMoveToNextPoint, new TimestampedPoint(point, (ulong)DateTime.UtcNow.Ticks));
                _calibrationStep.WaitOne(manualStepping ? Timeout.Infinite : 1000);
                if (_calibrationInterrupted)
                {
                    break;
                }

                _device.CollectCalibrationPoint((float)(point.X / _desktopSize.Width), (float)(point.Y / _desktopSize.Height));
            }

            var outcome = CalibrationOperationOutcome.Canceled;
            if (!_calibrationInterrupted)
            {
                FireEvent(EyeControlServiceEventId.CalibrationCalculationStarted);
                outcome = _device.ComputeAndApplyCalibration() ? CalibrationOperationOutcome.Successful : CalibrationOperationOutcome.FailedDueToInsufficientData;
            }

            _device.StopCalibration();
            if (outcome == CalibrationOperationOutcome.Successful)
            {
                SetCalibration(clear ? points : _currentCalibration.CalibPoints.Union(points).ToList());
            }

            lock (_sync) _calibration = null;
            FireEvent(EyeControlServiceEventId.CalibrationFinished, outcome);
        }

        private void SetCalibration(List<Point> points)
        {
            var noData = points.ToDictionary(p => p, p => new List<Point>());
            _currentCalibration = new CalibrationResult(points, noData, points.ToDictionary(p => p, p => new List<Point>()), false, Eye.Both, 0);
            FireEvent(EyeControlServiceEventId.CalibrationChanged, _currentCalibration);
        }

        /// <summary>
        /// The pattern's points in desktop pixels, placed over the calibration area (given in fractions of
        /// the desktop).
        /// </summary>
        private List<Point> PatternPoints(CalibrationSettings settings)
        {
            double[][] pattern;
            switch (settings.Pattern)
            {
                case CalibrationPattern.OnePoint:
                    pattern = new[] { new[] { 0.5, 0.5 } };
                    break;
                case CalibrationPattern.TwoPoints:
                    pattern = new[] { new[] { 0.25, 0.5 }, new[] { 0.75, 0.5 } };
                    break;
                case CalibrationPattern.FivePoints:
                    pattern = new[] { new[] { 0.5, 0.5 }, new[] { 0.1, 0.1 }, new[] { 0.9, 0.1 }, new[] { 0.1, 0.9 }, new[] { 0.9, 0.9 } };
                    break;
                default:
                    pattern = new[] { 0.1, 0.5, 0.9 }.SelectMany(y => new[] { 0.1, 0.5, 0.9 }.Select(x => new[] { x, y })).ToArray();
                    break;
            }

            var area = settings.CalibrationArea;
            return pattern.Select(p => new Point((area.X + p[0] * area.Width) * _desktopSize.Width, (area.Y + p[1] * area.Height) * _desktopSize.Height)).ToList();
        }

        #endregion

        private static FaultException<ServiceFaultDescriptor> Fault(ServiceFault fault, string message)
        {
            return new FaultException<ServiceFaultDescriptor>(new ServiceFaultDescriptor(message, fault), message);
        }

        private sealed class Profile
        {
            public Profile(UserProfile settings)
            {
                Settings = settings;
                ClientInteractionSettings = new Dictionary<string, InteractionSettings>();
                ClientProperties = new Dictionary<string, ClientPropertyCollection>();
            }

            public UserProfile Settings { get; set; }

            public Dictionary<string, InteractionSettings> ClientInteractionSettings { get; private set; }

            public Dictionary<string, ClientPropertyCollection> ClientProperties { get; private set; }

            public byte[] Calibration { get; set; }

            public CalibrationResult CalibrationResult { get; set; }
        }
    }
}
