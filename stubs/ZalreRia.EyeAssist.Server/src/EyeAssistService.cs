// Part of the replacement for the EyeAssist server program: the service its clients call. Keeps the settings
// (saved to a file after each change), the connected clients and which of them is the active interaction
// client, and tells the clients of every change through their callback channel. The replacement has no input
// hooks, on-screen keyboard or secure desktop of its own, so it sends no input events and its keyboard is
// never open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using ZalreRia.EyeAssist.Client.Calibration;
using ZalreRia.EyeAssist.Client.Contracts;
using ZalreRia.EyeAssist.Client.Settings;

namespace ZalreRia.EyeAssist.Server
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class EyeAssistService : IEyeAssistService
    {
        private const string GlobalPauseSetting = "GlobalPause";

        /// <summary>Calibration points, normalized to the display: the corners and centre, and for a
        /// standard calibration also the middles of the edges.</summary>
        private static readonly KeyValuePair<float, float>[] FastCalibrationPoints =
        {
            Point(0.5f, 0.5f), Point(0.1f, 0.1f), Point(0.9f, 0.1f), Point(0.1f, 0.9f), Point(0.9f, 0.9f)
        };

        private static readonly KeyValuePair<float, float>[] EdgeCalibrationPoints =
        {
            Point(0.5f, 0.1f), Point(0.1f, 0.5f), Point(0.9f, 0.5f), Point(0.5f, 0.9f)
        };

        private readonly object _lock = new object();
        private readonly string _settingsFile;
        private readonly StreamDevice _device;
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();
        private readonly Dictionary<IEyeAssistServiceCallback, string> _clients = new Dictionary<IEyeAssistServiceCallback, string>();
        private IEyeAssistServiceCallback _activeClient;
        private bool _isCalibrating;

        public EyeAssistService(string settingsFile, StreamDevice device)
        {
            _settingsFile = settingsFile;
            _device = device;
            if (File.Exists(settingsFile))
            {
                foreach (var line in File.ReadAllLines(settingsFile))
                {
                    var separator = line.IndexOf('=');
                    if (separator > 0)
                    {
                        _settings[line.Substring(0, separator)] = line.Substring(separator + 1);
                    }
                }
            }

            if (_device != null)
            {
                _device.ConnectionChanged += connected => Notify(client => client.NotifyEyeTrackerChanged(GetEyeTrackerIdentity()));
            }
        }

        public IEnumerable<string> ClientNames
        {
            get
            {
                lock (_lock)
                {
                    return _clients.Values.ToList();
                }
            }
        }

        public void Register(string clientName)
        {
            var callback = OperationContext.Current.GetCallbackChannel<IEyeAssistServiceCallback>();
            var channel = (ICommunicationObject)callback;
            channel.Closed += (sender, args) => RemoveClient(callback);
            channel.Faulted += (sender, args) => RemoveClient(callback);
            lock (_lock)
            {
                _clients[callback] = clientName;
            }

            Console.WriteLine("Client connected: {0}.", clientName);
        }

        public string GetSetting(string name)
        {
            lock (_lock)
            {
                string value;
                return _settings.TryGetValue(name, out value) ? value : null;
            }
        }

        public void SetSetting(string name, string value)
        {
            bool isGlobalPause;
            lock (_lock)
            {
                string oldValue;
                if (_settings.TryGetValue(name, out oldValue) && oldValue == value)
                {
                    return;
                }

                _settings[name] = value;
                File.WriteAllLines(_settingsFile, _settings.Select(setting => setting.Key + "=" + setting.Value));
                isGlobalPause = name == GlobalPauseSetting;
            }

            Notify(client => client.NotifySettingChanged(name, value));
            if (isGlobalPause)
            {
                var paused = IsGlobalPaused;
                Notify(client =>
                {
                    if (paused)
                    {
                        client.Pause();
                    }
                    else
                    {
                        client.Resume(false, false);
                    }
                });
            }
        }

        public void ClaimActiveClientStatus()
        {
            var caller = OperationContext.Current.GetCallbackChannel<IEyeAssistServiceCallback>();
            IEyeAssistServiceCallback previous;
            lock (_lock)
            {
                previous = _activeClient;
                if (previous == caller)
                {
                    return;
                }

                _activeClient = caller;
            }

            var paused = IsGlobalPaused;
            if (previous != null)
            {
                Send(previous, client => client.NotifyActiveInteractionClientChanged(new ActiveInteractionClientChangedEventArgs(false, paused, false, false)));
            }

            Send(caller, client => client.NotifyActiveInteractionClientChanged(new ActiveInteractionClientChangedEventArgs(true, paused, false, false)));
        }

        public void DisclaimActiveClientStatus()
        {
            var caller = OperationContext.Current.GetCallbackChannel<IEyeAssistServiceCallback>();
            lock (_lock)
            {
                if (_activeClient != caller)
                {
                    return;
                }

                _activeClient = null;
            }

            Send(caller, client => client.NotifyActiveInteractionClientChanged(new ActiveInteractionClientChangedEventArgs(false, IsGlobalPaused, false, false)));
        }

        public bool GetIsKeyboardOpen()
        {
            return false;
        }

        public void HideKeyboard()
        {
        }

        /// <summary>
        /// Runs in the background; a calibration asked for while one runs is ignored.
        /// </summary>
        public void StartCalibration(CalibrationType calibrationType)
        {
            lock (_lock)
            {
                if (_isCalibrating)
                {
                    return;
                }

                _isCalibrating = true;
            }

            Notify(client => client.NotifyCalibrationStarted());
            Task.Run(() =>
            {
                var points = calibrationType == CalibrationType.Fast ? FastCalibrationPoints : FastCalibrationPoints.Concat(EdgeCalibrationPoints);
                var isSuccessful = _device != null && _device.IsConnected && _device.Calibrate(points);
                lock (_lock)
                {
                    _isCalibrating = false;
                }

                Notify(client => client.NotifyCalibrationCompleted(new CalibrationCompletedEventArgs(isSuccessful)));
            });
        }

        public EyeTrackerIdentity GetEyeTrackerIdentity()
        {
            if (_device == null || !_device.IsConnected)
            {
                return new EyeTrackerIdentity { Model = string.Empty, SerialNumber = string.Empty };
            }

            return new EyeTrackerIdentity { Model = _device.Info.model, SerialNumber = _device.Info.serial_number };
        }

        /// <summary>
        /// Asks every client to exit, as the server does when it stops.
        /// </summary>
        public void RequestClientShutdown()
        {
            Notify(client => client.RequestClientShutdown());
        }

        private bool IsGlobalPaused
        {
            get { return string.Equals(GetSetting(GlobalPauseSetting), bool.TrueString, StringComparison.OrdinalIgnoreCase); }
        }

        private static KeyValuePair<float, float> Point(float x, float y)
        {
            return new KeyValuePair<float, float>(x, y);
        }

        private void Notify(Action<IEyeAssistServiceCallback> call)
        {
            List<IEyeAssistServiceCallback> clients;
            lock (_lock)
            {
                clients = _clients.Keys.ToList();
            }

            foreach (var client in clients)
            {
                Send(client, call);
            }
        }

        private void Send(IEyeAssistServiceCallback client, Action<IEyeAssistServiceCallback> call)
        {
            try
            {
                call(client);
            }
            catch (Exception exception) when (exception is CommunicationException || exception is TimeoutException || exception is ObjectDisposedException)
            {
                RemoveClient(client);
            }
        }

        private void RemoveClient(IEyeAssistServiceCallback client)
        {
            string name;
            lock (_lock)
            {
                if (!_clients.TryGetValue(client, out name))
                {
                    return;
                }

                _clients.Remove(client);
                if (_activeClient == client)
                {
                    _activeClient = null;
                }
            }

            Console.WriteLine("Client disconnected: {0}.", name);
        }
    }
}
