namespace ZalreRia.EyeAssist.Client.Server
{
    using System;
    using System.ServiceModel;
    using System.Threading;
    using Calibration;
    using Contracts;
    using Settings;
    using SharedComponents.Extensions;
    using SharedComponents.Utilities;

    /// <summary>
    /// Keeps a client connected to the EyeAssist server: it connects in the background right away and,
    /// whenever the connection is down, tries again every second. The server's calls reach the given
    /// callback; the ones the client layer handles are passed on as this manager's events. With a
    /// <see cref="ServerStartup"/> and <c>restartServerOnConnectionLost</c>, a lost connection also
    /// starts the server again.
    /// </summary>
    public class ServerManager : DisposableBase, IServerManager
    {
        private const int ReconnectIntervalMilliseconds = 1000;

        private readonly object _lock = new object();
        private readonly object _connectLock = new object();
        private readonly ILog _log;
        private readonly string _clientName;
        private readonly ServerStartup _serverStartup;
        private readonly IEyeAssistServiceCallback _callback;
        private readonly bool _restartServerOnConnectionLost;
        private readonly DuplexChannelFactory<IEyeAssistService> _channelFactory;
        private readonly Timer _connectTimer;
        private IEyeAssistService _channel;
        private bool _isDisposed;

        public ServerManager(ILog log, string clientName, IEyeAssistServiceCallback callback)
            : this(log, clientName, null, callback)
        {
        }

        public ServerManager(ILog log, string clientName, ServerStartup serverStartup, IEyeAssistServiceCallback callback, bool restartServerOnConnectionLost = false)
        {
            _log = log;
            _clientName = clientName;
            _serverStartup = serverStartup;
            _callback = callback;
            _restartServerOnConnectionLost = restartServerOnConnectionLost;

            _callback.SettingChanged += OnSettingChanged;
            _callback.CalibrationStarted += OnCalibrationStarted;
            _callback.CalibrationCompleted += OnCalibrationCompleted;
            _callback.EyeTrackerChanged += OnEyeTrackerChanged;

            _channelFactory = new DuplexChannelFactory<IEyeAssistService>(new InstanceContext(callback), ServerUtilities.CreateBinding(), new EndpointAddress(ServerUtilities.ServiceAddress));
            _connectTimer = new Timer(state => TryConnect(), null, 0, ReconnectIntervalMilliseconds);
        }

        public event EventHandler<CommunicationStateChangedEventArgs> CommunicationStateChanged;

        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public event EventHandler CalibrationStarted;

        public event EventHandler<CalibrationCompletedEventArgs> CalibrationCompleted;

        public event EventHandler<EyeTrackerIdentityEventArgs> EyeTrackerChanged;

        public bool IsConnected
        {
            get
            {
                lock (_lock)
                {
                    return _channel != null;
                }
            }
        }

        public string GetSetting(string name)
        {
            return Call(service => service.GetSetting(name), null);
        }

        public void SetSetting(string name, string value)
        {
            Call(service => service.SetSetting(name, value));
        }

        public void ClaimActiveClientStatus()
        {
            Call(service => service.ClaimActiveClientStatus());
        }

        public void DisclaimActiveClientStatus()
        {
            Call(service => service.DisclaimActiveClientStatus());
        }

        public bool GetIsKeyboardOpen()
        {
            return Call(service => service.GetIsKeyboardOpen(), false);
        }

        public void HideKeyboard()
        {
            Call(service => service.HideKeyboard());
        }

        public void StartCalibration(CalibrationType calibrationType)
        {
            Call(service => service.StartCalibration(calibrationType));
        }

        public EyeTrackerIdentity GetEyeTrackerIdentity()
        {
            return Call(service => service.GetEyeTrackerIdentity(), null);
        }

        /// <summary>
        /// The connection is dropped rather than closed: closing a duplex session can wait out its whole
        /// close timeout.
        /// </summary>
        protected override void Dispose(bool disposeManaged)
        {
            if (!disposeManaged)
            {
                return;
            }

            IEyeAssistService channel;
            lock (_lock)
            {
                _isDisposed = true;
                channel = _channel;
                _channel = null;
            }

            _connectTimer.Dispose();
            _callback.SettingChanged -= OnSettingChanged;
            _callback.CalibrationStarted -= OnCalibrationStarted;
            _callback.CalibrationCompleted -= OnCalibrationCompleted;
            _callback.EyeTrackerChanged -= OnEyeTrackerChanged;
            Abort(channel);
            _channelFactory.Abort();
        }

        private void TryConnect()
        {
            if (!Monitor.TryEnter(_connectLock))
            {
                return;
            }

            try
            {
                lock (_lock)
                {
                    if (_isDisposed || _channel != null)
                    {
                        return;
                    }
                }

                IEyeAssistService channel = null;
                try
                {
                    channel = _channelFactory.CreateChannel();
                    ((ICommunicationObject)channel).Open();
                    channel.Register(_clientName);
                }
                catch (Exception exception)
                {
                    Abort(channel);
                    _log.Debug("No connection to the EyeAssist server yet: " + exception.Message);
                    return;
                }

                lock (_lock)
                {
                    if (_isDisposed)
                    {
                        Abort(channel);
                        return;
                    }

                    ((ICommunicationObject)channel).Faulted += (sender, args) => OnConnectionLost(channel);
                    _channel = channel;
                }

                _log.Info("Connected to the EyeAssist server as " + _clientName + ".");
                CommunicationStateChanged.Raise(this, new CommunicationStateChangedEventArgs(true));
            }
            finally
            {
                Monitor.Exit(_connectLock);
            }
        }

        private void OnConnectionLost(IEyeAssistService channel)
        {
            lock (_lock)
            {
                if (_channel != channel)
                {
                    return;
                }

                _channel = null;
            }

            Abort(channel);
            _log.Warn("The connection to the EyeAssist server was lost.");
            CommunicationStateChanged.Raise(this, new CommunicationStateChangedEventArgs(false));

            if (_restartServerOnConnectionLost && _serverStartup != null)
            {
                _serverStartup.RestartServerProcess();
            }
        }

        private void Call(Action<IEyeAssistService> operation)
        {
            Call(service =>
            {
                operation(service);
                return true;
            }, false);
        }

        private T Call<T>(Func<IEyeAssistService, T> operation, T fallback)
        {
            IEyeAssistService channel;
            lock (_lock)
            {
                channel = _channel;
            }

            if (channel == null)
            {
                _log.Debug("Not connected to the EyeAssist server: call dropped.");
                return fallback;
            }

            try
            {
                return operation(channel);
            }
            catch (Exception exception) when (exception is CommunicationException || exception is TimeoutException || exception is ObjectDisposedException)
            {
                _log.Warn("A call to the EyeAssist server failed.", exception);
                OnConnectionLost(channel);
                return fallback;
            }
        }

        private static void Abort(IEyeAssistService channel)
        {
            if (channel != null)
            {
                ((ICommunicationObject)channel).Abort();
            }
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            SettingChanged.Raise(this, e);
        }

        private void OnCalibrationStarted(object sender, EventArgs e)
        {
            CalibrationStarted.Raise(this);
        }

        private void OnCalibrationCompleted(object sender, CalibrationCompletedEventArgs e)
        {
            CalibrationCompleted.Raise(this, e);
        }

        private void OnEyeTrackerChanged(object sender, EyeTrackerIdentityEventArgs e)
        {
            EyeTrackerChanged.Raise(this, e);
        }
    }
}
