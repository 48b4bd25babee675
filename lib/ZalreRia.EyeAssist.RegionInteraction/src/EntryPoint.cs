namespace ZalreRia.EyeAssist.RegionInteraction
{
    using System;
    using System.Windows;
    using Client.Contracts;
    using Client.Settings;
    using Tobii.EyeX.Client;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;
    using Tobii.Tech.NETCommon.Mathematics;
    using Size = Tobii.Tech.NETCommon.Mathematics.Size;

    /// <summary>
    /// What region interaction asks of the program that hosts it.
    /// </summary>
    public interface IRegionInteractionUiAccessPoint
    {
        bool IsRegionInteractionFeedbackShown { get; }

        bool IsTaskbarRestoreIconFocused { get; set; }

        Window RegionInteractionFeedbackWindowParent { get; set; }
    }

    public interface IRegionInteractionEntryPoint : IDisposable
    {
        bool IsEnabled { get; set; }

        bool IsAlwaysInteractiveRegionEnabled { get; set; }

        bool IsActiveInteractionClient { get; set; }

        /// <summary>
        /// A region has the gaze focus and its feedback is shown.
        /// </summary>
        bool HasActiveRegion { get; }

        Window FeedbackWindow { get; }

        void Initialize(Host host, SettingsProvider settingsProvider, IRegionInteractionUiAccessPoint uiAccessPoint,
                        EngineStateObserver<Rectangle> screenBoundsObserver, EngineStateObserver<Size> displaySizeObserver,
                        EngineStateObserver<GazeTracking> gazeTrackingObserver, EngineStateObserver<PropertyBag> focusedInteractorObserver,
                        EngineStateObserver<EyeTrackingDeviceStatus> eyeTrackerStatusObserver, EngineStateObserver<string> serialNumberObserver,
                        EngineStateObserver<string> modelObserver, EngineStateObserver<string> platformTypeObserver,
                        EngineStateObserver<string> firmwareVersionObserver, IEyeAssistServiceCallback serviceCallback, string feedbackWindowName);
    }

    /// <summary>
    /// The client program's gaze regions interact while region interaction is enabled and the program is
    /// the active interaction client, the gaze is tracked and no calibration runs; the region the engine
    /// reports focused then has its feedback window shown.
    /// </summary>
    public class EntryPoint : IRegionInteractionEntryPoint
    {
        private EngineStateObserver<GazeTracking> _gazeTrackingObserver;
        private EngineStateObserver<PropertyBag> _focusedInteractorObserver;
        private IEyeAssistServiceCallback _serviceCallback;
        private bool _isEnabled;
        private bool _isActiveInteractionClient;
        private bool _isCalibrating;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                Update();
            }
        }

        public bool IsAlwaysInteractiveRegionEnabled { get; set; }

        public bool IsActiveInteractionClient
        {
            get { return _isActiveInteractionClient; }
            set
            {
                _isActiveInteractionClient = value;
                Update();
            }
        }

        public bool HasActiveRegion { get; private set; }

        public Window FeedbackWindow { get; private set; }

        public void Initialize(Host host, SettingsProvider settingsProvider, IRegionInteractionUiAccessPoint uiAccessPoint,
                               EngineStateObserver<Rectangle> screenBoundsObserver, EngineStateObserver<Size> displaySizeObserver,
                               EngineStateObserver<GazeTracking> gazeTrackingObserver, EngineStateObserver<PropertyBag> focusedInteractorObserver,
                               EngineStateObserver<EyeTrackingDeviceStatus> eyeTrackerStatusObserver, EngineStateObserver<string> serialNumberObserver,
                               EngineStateObserver<string> modelObserver, EngineStateObserver<string> platformTypeObserver,
                               EngineStateObserver<string> firmwareVersionObserver, IEyeAssistServiceCallback serviceCallback, string feedbackWindowName)
        {
            _gazeTrackingObserver = gazeTrackingObserver;
            _focusedInteractorObserver = focusedInteractorObserver;
            _serviceCallback = serviceCallback;
            FeedbackWindow = new Window
            {
                Title = feedbackWindowName,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = null,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false
            };

            _gazeTrackingObserver.Changed += OnGazeTrackingChanged;
            _focusedInteractorObserver.Changed += OnFocusedInteractorChanged;
            _serviceCallback.CalibrationStarted += OnCalibrationStarted;
            _serviceCallback.CalibrationCompleted += OnCalibrationCompleted;
            Update();
        }

        public void Dispose()
        {
            if (_focusedInteractorObserver != null)
            {
                _gazeTrackingObserver.Changed -= OnGazeTrackingChanged;
                _focusedInteractorObserver.Changed -= OnFocusedInteractorChanged;
                _serviceCallback.CalibrationStarted -= OnCalibrationStarted;
                _serviceCallback.CalibrationCompleted -= OnCalibrationCompleted;
                _focusedInteractorObserver = null;
            }

            if (FeedbackWindow != null)
            {
                FeedbackWindow.Dispatcher.BeginInvoke(new Action(FeedbackWindow.Close));
            }
        }

        private void OnGazeTrackingChanged(object sender, EngineStateValue<GazeTracking> e)
        {
            Update();
        }

        private void OnFocusedInteractorChanged(object sender, EngineStateValue<PropertyBag> e)
        {
            Update();
        }

        private void OnCalibrationStarted(object sender, EventArgs e)
        {
            _isCalibrating = true;
            Update();
        }

        private void OnCalibrationCompleted(object sender, Client.Calibration.CalibrationCompletedEventArgs e)
        {
            _isCalibrating = false;
            Update();
        }

        private void Update()
        {
            if (_focusedInteractorObserver == null)
            {
                return;
            }

            var focused = _focusedInteractorObserver.CurrentValue;
            var gaze = _gazeTrackingObserver.CurrentValue;
            var hasActiveRegion = _isEnabled && _isActiveInteractionClient && !_isCalibrating
                && gaze != null && gaze.IsValid && gaze.Value == GazeTracking.GazeTracked
                && focused != null && focused.IsValid && focused.Value != null;
            if (hasActiveRegion == HasActiveRegion)
            {
                return;
            }

            HasActiveRegion = hasActiveRegion;
            FeedbackWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (HasActiveRegion)
                {
                    FeedbackWindow.Show();
                }
                else
                {
                    FeedbackWindow.Hide();
                }
            }));
        }
    }
}
