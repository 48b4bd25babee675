namespace ZalreRia.EyeAssist.ConfigurationGuide.ViewModels
{
    using System;
    using System.Windows.Input;
    using Client.Applet;
    using Client.Calibration;
    using Client.Interaction;
    using Client.Server;
    using Client.Settings;
    using Foundation.Configuration;
    using Menus;
    using Menus.MenuItems;
    using Menus.Transitions;
    using SharedComponents.Localization;
    using SharedComponents.Utilities;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;

    /// <summary>
    /// A page of the configuration guide: below its content a footer offers the way back and forth.
    /// </summary>
    public class ConfigurationGuideViewModelBase : MenuItem
    {
        private bool _isFooterVisible = true;
        private bool _canContinue = true;

        public ConfigurationGuideViewModelBase(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            NextCommand = new Command(parameter => MenuController.Transition(TransitionDirection.Next), parameter => CanContinue);
            PreviousCommand = new Command(parameter => MenuController.Transition(TransitionDirection.Previous), parameter => true);
        }

        public bool IsFooterVisible
        {
            get { return _isFooterVisible; }
            set
            {
                _isFooterVisible = value;
                NotifyPropertyChanged("IsFooterVisible");
            }
        }

        /// <summary>
        /// Whether the page lets the guide go on.
        /// </summary>
        public bool CanContinue
        {
            get { return _canContinue; }
            protected set
            {
                _canContinue = value;
                NotifyPropertyChanged("CanContinue");
            }
        }

        public ICommand NextCommand { get; private set; }

        public ICommand PreviousCommand { get; private set; }

        public override void OnEnter(string source, object data = null)
        {
            base.OnEnter(source, data);
            MenuController.CanCloseWithGaze = false;
        }
    }

    /// <summary>
    /// Shown for a page name the guide does not have.
    /// </summary>
    public class PageNotFoundViewModel : ConfigurationGuideViewModelBase
    {
        public PageNotFoundViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            IsFooterVisible = false;
        }
    }

    /// <summary>
    /// Asks for the eye tracker: the guide goes on once it is connected.
    /// </summary>
    public class EyeTrackerViewModel : ConfigurationGuideViewModelBase
    {
        private readonly EngineStateObserver<EyeTrackingDeviceStatus> _statusObserver;
        private readonly IConfigurationState _configurationState;

        public EyeTrackerViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources,
                                   EngineStateObserver<EyeTrackingDeviceStatus> statusObserver, IConfigurationState configurationState)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            _statusObserver = statusObserver;
            _configurationState = configurationState;
            _statusObserver.Changed += OnStateChanged;
            _configurationState.Changed += OnStateChanged;
            Update();
        }

        public bool IsEyeTrackerConnected { get; private set; }

        public bool IsFirmwareUpdating { get; private set; }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _statusObserver.Changed -= OnStateChanged;
                _configurationState.Changed -= OnStateChanged;
            }
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            Update();
        }

        private void Update()
        {
            var status = _statusObserver.CurrentValue;
            IsEyeTrackerConnected = status != null && status.IsValid && status.Value != EyeTrackingDeviceStatus.DeviceNotConnected && status.Value != EyeTrackingDeviceStatus.Initializing;
            IsFirmwareUpdating = _configurationState.IsFirmwareUpdating;
            CanContinue = IsEyeTrackerConnected && !IsFirmwareUpdating;
            NotifyPropertyChanged("IsEyeTrackerConnected");
            NotifyPropertyChanged("IsFirmwareUpdating");
        }
    }

    /// <summary>
    /// Sets up the display: opens the engine's display setup tool; the guide goes on once the eye
    /// tracker's configuration is valid.
    /// </summary>
    public class DisplaySetupViewModel : ConfigurationGuideViewModelBase
    {
        private readonly Host _host;
        private readonly EngineStateObserver<EyeTrackingConfigurationStatus> _configurationStatusObserver;

        public DisplaySetupViewModel(string name, IMenuController menuController, IServerManager serverManager, SettingsProvider settingsProvider, ILocalizedResources localizedResources,
                                     Host host, EngineStateObserver<EyeTrackingDeviceStatus> statusObserver, EngineStateObserver<EyeTrackingConfigurationStatus> configurationStatusObserver)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            _host = host;
            _configurationStatusObserver = configurationStatusObserver;
            _configurationStatusObserver.Changed += OnConfigurationStatusChanged;
            StartDisplaySetupCommand = new Command(parameter => _host.Context.LaunchConfigurationTool(ConfigurationTool.SetupDisplay, null), parameter => true);
            Update();
        }

        public ICommand StartDisplaySetupCommand { get; private set; }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _configurationStatusObserver.Changed -= OnConfigurationStatusChanged;
            }
        }

        private void OnConfigurationStatusChanged(object sender, EngineStateValue<EyeTrackingConfigurationStatus> e)
        {
            Update();
        }

        private void Update()
        {
            var status = _configurationStatusObserver.CurrentValue;
            CanContinue = status != null && status.IsValid && status.Value == EyeTrackingConfigurationStatus.Valid;
        }
    }

    /// <summary>
    /// Runs a calibration on the EyeAssist server when entered: a successful one moves the guide on, a
    /// failed one can be tried again. Without the server the user is told it cannot be reached.
    /// </summary>
    public class CalibrationViewModel : ConfigurationGuideViewModelBase
    {
        private readonly IServerManager _serverManager;
        private readonly SmorgasbordApplication _smorgasbordApplication;
        private bool _isCalibrationFailed;

        public CalibrationViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, IServerManager serverManager, ILocalizedResources localizedResources, SmorgasbordApplication smorgasbordApplication)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            _serverManager = serverManager;
            _smorgasbordApplication = smorgasbordApplication;
            IsFooterVisible = false;
            CalibrationType = CalibrationType.Standard;
            RetryCommand = new Command(parameter => StartCalibration(), parameter => true);
            _serverManager.CalibrationCompleted += OnCalibrationCompleted;
        }

        public CalibrationType CalibrationType { get; set; }

        public bool IsCalibrationFailed
        {
            get { return _isCalibrationFailed; }
            private set
            {
                _isCalibrationFailed = value;
                NotifyPropertyChanged("IsCalibrationFailed");
            }
        }

        public ICommand RetryCommand { get; private set; }

        public override void OnEnter(string source, object data = null)
        {
            base.OnEnter(source, data);
            StartCalibration();
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _serverManager.CalibrationCompleted -= OnCalibrationCompleted;
            }
        }

        private void StartCalibration()
        {
            IsCalibrationFailed = false;
            if (!_serverManager.IsConnected)
            {
                IsCalibrationFailed = true;
                _smorgasbordApplication.ShowCouldNotConnectToEngineNotification();
                return;
            }

            _serverManager.StartCalibration(CalibrationType);
        }

        private void OnCalibrationCompleted(object sender, CalibrationCompletedEventArgs e)
        {
            RunOnDispatcher(() =>
            {
                if (MenuController.CurrentMenuItemName != Name)
                {
                    return;
                }

                if (e.IsSuccessful)
                {
                    MenuController.Transition(TransitionDirection.Next);
                }
                else
                {
                    IsCalibrationFailed = true;
                }
            });
        }

        private static void RunOnDispatcher(Action action)
        {
            var application = System.Windows.Application.Current;
            if (application != null)
            {
                application.Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }

    public class CalibrationDoneViewModel : ConfigurationGuideViewModelBase
    {
        public CalibrationDoneViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
        }
    }

    /// <summary>
    /// Lets the user choose how gaze targets are activated: by dwelling on them or with a switch.
    /// </summary>
    public class ActivationMethodViewModel : ConfigurationGuideViewModelBase
    {
        public ActivationMethodViewModel(string name, IMenuController menuController, SettingsProvider settingsProvider, ILocalizedResources localizedResources)
            : base(name, menuController, settingsProvider, localizedResources)
        {
        }

        public bool IsDwell
        {
            get { return SettingsProvider.GlobalActivationMethod == ActivationMethod.Dwell; }
            set
            {
                if (value)
                {
                    SettingsProvider.GlobalActivationMethod = ActivationMethod.Dwell;
                }

                NotifyPropertyChanged("IsDwell");
                NotifyPropertyChanged("IsSwitch");
            }
        }

        public bool IsSwitch
        {
            get { return SettingsProvider.GlobalActivationMethod == ActivationMethod.SwitchClick; }
            set
            {
                if (value)
                {
                    SettingsProvider.GlobalActivationMethod = ActivationMethod.SwitchClick;
                }

                NotifyPropertyChanged("IsDwell");
                NotifyPropertyChanged("IsSwitch");
            }
        }
    }
}
