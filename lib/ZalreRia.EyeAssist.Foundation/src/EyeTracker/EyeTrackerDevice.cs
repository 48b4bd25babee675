namespace ZalreRia.EyeAssist.Foundation.EyeTracker
{
    using System;
    using Client.EyeTracker;
    using Common.EyeTracker;
    using SharedComponents.Extensions;
    using SharedComponents.Utilities;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;

    /// <summary>
    /// Whether the user's gaze is tracked now.
    /// </summary>
    public interface IGazeTrackingStateProvider : IDisposable
    {
        event EventHandler GazeTrackingChanged;

        bool IsGazeTracked { get; }
    }

    public class GazeTrackingStateProvider : DisposableBase, IGazeTrackingStateProvider
    {
        private readonly EngineStateObserver<GazeTracking> _gazeTrackingObserver;

        public GazeTrackingStateProvider(EngineStateObserver<GazeTracking> gazeTrackingObserver)
        {
            _gazeTrackingObserver = gazeTrackingObserver;
            _gazeTrackingObserver.Changed += OnGazeTrackingChanged;
        }

        public event EventHandler GazeTrackingChanged;

        public bool IsGazeTracked
        {
            get
            {
                var value = _gazeTrackingObserver.CurrentValue;
                return value != null && value.IsValid && value.Value == GazeTracking.GazeTracked;
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _gazeTrackingObserver.Changed -= OnGazeTrackingChanged;
            }
        }

        private void OnGazeTrackingChanged(object sender, EngineStateValue<GazeTracking> e)
        {
            GazeTrackingChanged.Raise(this);
        }
    }

    /// <summary>
    /// The eye tracker as the engine's states tell it. It counts as connected while the engine reports
    /// a device status other than not connected or initializing.
    /// </summary>
    public class EyeTrackerDevice : DisposableBase, IEyeTracker
    {
        private readonly EngineStateObserver<EyeTrackingDeviceStatus> _statusObserver;
        private readonly EngineStateObserver<string> _serialNumberObserver;
        private readonly EngineStateObserver<string> _modelObserver;
        private readonly EngineStateObserver<string> _platformTypeObserver;
        private readonly EngineStateObserver<string> _firmwareVersionObserver;
        private bool _isConnected;

        public EyeTrackerDevice(Host host,
                                EngineStateObserver<EyeTrackingDeviceStatus> statusObserver,
                                IGazeTrackingStateProvider gazeTrackingStateProvider,
                                EngineStateObserver<string> serialNumberObserver,
                                EngineStateObserver<string> modelObserver,
                                EngineStateObserver<string> platformTypeObserver,
                                EngineStateObserver<string> firmwareVersionObserver)
        {
            Host = host;
            GazeTrackingStateProvider = gazeTrackingStateProvider;
            _statusObserver = statusObserver;
            _serialNumberObserver = serialNumberObserver;
            _modelObserver = modelObserver;
            _platformTypeObserver = platformTypeObserver;
            _firmwareVersionObserver = firmwareVersionObserver;
            _isConnected = ReadIsConnected();
            _statusObserver.Changed += OnStatusChanged;
        }

        public event EventHandler<IsConnectedChangedEventArgs> IsConnectedChanged;

        public Host Host { get; private set; }

        public IGazeTrackingStateProvider GazeTrackingStateProvider { get; private set; }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        public EyeTrackingDeviceStatus? Status
        {
            get
            {
                var value = _statusObserver.CurrentValue;
                return value != null && value.IsValid ? value.Value : (EyeTrackingDeviceStatus?)null;
            }
        }

        public string SerialNumber
        {
            get { return Read(_serialNumberObserver); }
        }

        public string Model
        {
            get { return Read(_modelObserver); }
        }

        public string PlatformType
        {
            get { return Read(_platformTypeObserver); }
        }

        public string FirmwareVersion
        {
            get { return Read(_firmwareVersionObserver); }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _statusObserver.Changed -= OnStatusChanged;
            }
        }

        private static string Read(EngineStateObserver<string> observer)
        {
            var value = observer.CurrentValue;
            return value != null && value.IsValid ? value.Value : string.Empty;
        }

        private bool ReadIsConnected()
        {
            var status = Status;
            return status.HasValue && status.Value != EyeTrackingDeviceStatus.DeviceNotConnected && status.Value != EyeTrackingDeviceStatus.Initializing;
        }

        private void OnStatusChanged(object sender, EngineStateValue<EyeTrackingDeviceStatus> e)
        {
            var isConnected = ReadIsConnected();
            if (isConnected == _isConnected)
            {
                return;
            }

            _isConnected = isConnected;
            IsConnectedChanged.Raise(this, new IsConnectedChangedEventArgs(isConnected));
        }
    }
}
