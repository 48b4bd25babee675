namespace Tobii.GazeSelection.TecSuiteInteraction
{
    using System;
    using System.IO;
    using System.Windows;
    using Microsoft.Win32;
    using Tobii.GazeSelection.Common.DisplayAreaHandling;
    using Tobii.GazeSelection.Common.EyeTracking;
    using Tobii.GazeSelection.Common.LowLevelHooks;
    using Tobii.GazeSelection.Common.SecureDesktop;
    using Tobii.QuavaRia.Client;
    using Tobii.QuavaRia.Client.Interaction;
    using ZalreRia.SharedComponents.Logging;
    using ZalreRia.SharedComponents.Utilities;
    using EyeValidity = Tobii.GazeSelection.Common.EyeTracking.EyeValidity;
    using TecEyeValidity = Tobii.QuavaRia.Client.EyeValidity;
    using TecEyeTracker = Tobii.QuavaRia.Client.EyeTracker;

    /// <summary>
    /// Whether the Tec client library can be loaded.
    /// </summary>
    public static class TecSuiteAssemblyInfo
    {
        private static readonly Lazy<bool> IsLoaded = new Lazy<bool>(() =>
        {
            try
            {
                AppDomain.CurrentDomain.Load("Tobii.QuavaRia.Client");
                return true;
            }
            catch (Exception e) when (e is FileNotFoundException || e is FileLoadException)
            {
                return false;
            }
        });

        public static bool IsTecClientAssemblyLoaded
        {
            get { return IsLoaded.Value; }
        }
    }

    /// <summary>
    /// The engine client over the Tec eye control server. Its hooks are the program's own; the lock
    /// screen counts as the secure desktop. Blocking interaction pauses the server's own gaze
    /// interaction.
    /// </summary>
    public class TecSuiteClient : DisposableBase, IEyeTrackingEngineClient, IEyeTrackingDeviceStatusProvider, ISecureDesktopWrapper
    {
        private const string ClientName = "Tobii Gaze Selection";

        private readonly DisplayPlaneProvider _calibrationPlaneProvider = new DisplayPlaneProvider();
        private bool _isInSleep;

        public TecSuiteClient(ILowLevelHooksWrapper lowLevelHooksWrapper)
        {
            LowLevelHooksWrapper = lowLevelHooksWrapper;
        }

        public event EventHandler<RawGazeCoordinateEventArgs> RawGazeData;

        public event EventHandler<ClientShutdownRequestedEventArgs> ClientShutdownRequested;

        public event EventHandler<ClientIsEnabledChangedEventArgs> ClientIsEnabledChanged;

        public event EventHandler<EyeTrackerConnectedChangedEventArgs> EyeTrackerConnectedChanged;

        public event EventHandler<SecureDesktopChangedEventArgs> SecureDesktopChanged;

        public bool IsInitialized { get; private set; }

        public bool IsTopmostConfigurationActive
        {
            get { return IsInitialized && Calibration.IsCalibrating; }
        }

        public EyeControlInteractionMode EyeControlInteractionMode
        {
            get
            {
                if (!IsInitialized)
                {
                    return EyeControlInteractionMode.Off;
                }

                switch (TecClient.InteractionMode)
                {
                    case InteractionMode.MouseEmulation:
                        return EyeControlInteractionMode.Off;
                    case InteractionMode.Paused:
                        return EyeControlInteractionMode.Paused;
                    default:
                        return EyeControlInteractionMode.On;
                }
            }
        }

        public ILowLevelHooksWrapper LowLevelHooksWrapper { get; private set; }

        public ISecureDesktopWrapper SecureDesktopWrapper
        {
            get { return this; }
        }

        public IDisplayPlaneProvider CalibrationPlaneProvider
        {
            get { return _calibrationPlaneProvider; }
        }

        /// <summary>
        /// The Tec server has no display setup tool.
        /// </summary>
        public IDisplaySetupStateProvider DisplaySetupStateProvider
        {
            get { return null; }
        }

        public bool IsEyeTrackerConnected
        {
            get { return IsInitialized && TecEyeTracker.IsConnected; }
        }

        public bool TryInitialize()
        {
            if (IsInitialized)
            {
                return true;
            }

            if (!TecSuiteAssemblyInfo.IsTecClientAssemblyLoaded)
            {
                Log.Error("Tec client assembly has not been loaded, cannot be initialized.");
                return false;
            }

            try
            {
                TecClient.Init(ClientName);
            }
            catch (QuavaRiaException e)
            {
                Log.Warn("Could not connect to the Tec eye control server.", e);
                return false;
            }

            TecClient.ServerIsShuttingDown += OnServerIsShuttingDown;
            TecClient.InteractionModeChanged += OnInteractionModeChanged;
            TecEyeTracker.ConnectionStateChanged += OnConnectionStateChanged;
            TecEyeTracker.CalibrationPlaneSizeChanged += OnCalibrationPlaneSizeChanged;
            Gaze.RawGazeData += OnRawGazeData;
            SystemEvents.SessionSwitch += OnSessionSwitch;
            _calibrationPlaneProvider.UpdateSize(TecEyeTracker.CalibrationPlaneSize);

            IsInitialized = true;
            return true;
        }

        /// <summary>
        /// No gaze is passed on while asleep.
        /// </summary>
        public void Sleep()
        {
            _isInSleep = true;
        }

        public void Wake()
        {
            _isInSleep = false;
        }

        public void Calibrate()
        {
            if (IsInitialized)
            {
                Calibration.Calibrate();
            }
        }

        public void BlockInteraction()
        {
            if (IsInitialized && TecClient.InteractionMode == InteractionMode.EyeControl)
            {
                TecClient.InteractionMode = InteractionMode.Paused;
            }
        }

        public void UnblockInteraction()
        {
            if (IsInitialized && TecClient.InteractionMode == InteractionMode.Paused)
            {
                TecClient.InteractionMode = InteractionMode.EyeControl;
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (!IsInitialized)
            {
                return;
            }

            SystemEvents.SessionSwitch -= OnSessionSwitch;
            Gaze.RawGazeData -= OnRawGazeData;
            TecEyeTracker.CalibrationPlaneSizeChanged -= OnCalibrationPlaneSizeChanged;
            TecEyeTracker.ConnectionStateChanged -= OnConnectionStateChanged;
            TecClient.InteractionModeChanged -= OnInteractionModeChanged;
            TecClient.ServerIsShuttingDown -= OnServerIsShuttingDown;
            try
            {
                TecClient.Close();
            }
            catch (QuavaRiaException e)
            {
                Log.Warn("Closing the Tec client failed.", e);
            }

            IsInitialized = false;
        }

        private static EyeValidity ToEyeValidity(TecEyeValidity validity)
        {
            switch (validity)
            {
                case TecEyeValidity.Validity0:
                    return EyeValidity.ValidityValid;
                case TecEyeValidity.Validity4:
                    return EyeValidity.Invalid;
                default:
                    return EyeValidity.ValidityUnknown;
            }
        }

        /// <summary>
        /// The gaze point is the mean of the eyes whose gaze is valid; NaN when neither is.
        /// </summary>
        private void OnRawGazeData(object sender, RawGazeDataEventArgs e)
        {
            if (_isInSleep)
            {
                return;
            }

            var validityLeftEye = ToEyeValidity(e.ValidityLeftEye);
            var validityRightEye = ToEyeValidity(e.ValidityRightEye);
            var left = validityLeftEye != EyeValidity.Invalid;
            var right = validityRightEye != EyeValidity.Invalid;
            var gazePoint = left && right
                ? new Point((e.LeftEyeGazePosition.X + e.RightEyeGazePosition.X) / 2, (e.LeftEyeGazePosition.Y + e.RightEyeGazePosition.Y) / 2)
                : left ? new Point(e.LeftEyeGazePosition.X, e.LeftEyeGazePosition.Y)
                : right ? new Point(e.RightEyeGazePosition.X, e.RightEyeGazePosition.Y)
                : new Point(double.NaN, double.NaN);

            RawGazeData?.Invoke(this, new RawGazeCoordinateEventArgs
            {
                GazePointData = gazePoint,
                CameraLeftEye = new Point(e.CameraLeftEye.X, e.CameraLeftEye.Y),
                CameraRightEye = new Point(e.CameraRightEye.X, e.CameraRightEye.Y),
                DistanceLeftEye = e.CameraLeftEye.Distance,
                DistanceRightEye = e.CameraRightEye.Distance,
                ValidityLeftEye = validityLeftEye,
                ValidityRightEye = validityRightEye
            });
        }

        private void OnServerIsShuttingDown(object sender, EventArgs e)
        {
            ClientShutdownRequested?.Invoke(this, new ClientShutdownRequestedEventArgs());
        }

        private void OnInteractionModeChanged(object sender, InteractionModeChangedEventArgs e)
        {
            ClientIsEnabledChanged?.Invoke(this, new ClientIsEnabledChangedEventArgs(e.InteractionMode == InteractionMode.EyeControl));
        }

        private void OnConnectionStateChanged(object sender, ConnectionStateChangedEventArgs e)
        {
            EyeTrackerConnectedChanged?.Invoke(this, new EyeTrackerConnectedChangedEventArgs(e.IsConnectedToEyeTracker));
        }

        private void OnCalibrationPlaneSizeChanged(object sender, CalibrationPlaneSizeChangedEventArgs e)
        {
            _calibrationPlaneProvider.UpdateSize(e.Size);
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLock || e.Reason == SessionSwitchReason.SessionUnlock)
            {
                SecureDesktopChanged?.Invoke(this, new SecureDesktopChangedEventArgs(e.Reason == SessionSwitchReason.SessionLock));
            }
        }
    }
}
