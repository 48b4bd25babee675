namespace ZalreRia.EyeAssist.Settings.ViewModels.EyeTracking
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Input;
    using Client.Server;
    using Client.Settings;
    using Common.EyeTracker;
    using Common.Functions;
    using Common.StreamEngine;
    using Foundation.Configuration;
    using Menus;
    using Menus.MenuItems;
    using SharedComponents.Localization;
    using SharedComponents.Logging;
    using SharedComponents.Utilities;
    using Tobii.Interaction;
    using Tobii.Interaction.Framework;

    /// <summary>
    /// The Calibration page: the user profiles with the active one, recalibration, and the connected eye
    /// tracker as the stream library reports it.
    /// </summary>
    public class CalibrationViewModel : MenuItem
    {
        private readonly IEyeTracker _eyeTracker;
        private readonly ConnectedEyeTrackerFactory _connectedEyeTrackerFactory;
        private readonly IConfigurationState _configurationState;
        private readonly EngineStateObserver<IList> _profilesObserver;
        private readonly EngineStateObserver<string> _activeProfileObserver;
        private string _eyeTrackerInformation;

        public CalibrationViewModel(string name, IMenuController menuController, Dictionary<string, string> tabs, SettingsProvider settingsProvider, ILocalizedResources localizedResources,
                                    IEyeTracker eyeTracker, ConnectedEyeTrackerFactory connectedEyeTrackerFactory, IConfigurationState configurationState,
                                    EngineStateObserver<IList> profilesObserver, EngineStateObserver<string> activeProfileObserver)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            Tabs = tabs;
            _eyeTracker = eyeTracker;
            _connectedEyeTrackerFactory = connectedEyeTrackerFactory;
            _configurationState = configurationState;
            _profilesObserver = profilesObserver;
            _activeProfileObserver = activeProfileObserver;
            _profilesObserver.Changed += OnProfilesChanged;
            _activeProfileObserver.Changed += OnActiveProfileChanged;
            RecalibrateCommand = new Command(parameter => _configurationState.LaunchConfigurationTool(ConfigurationTool.Recalibrate), parameter => _eyeTracker.IsConnected);
            CreateProfileCommand = new Command(parameter => _configurationState.LaunchConfigurationTool(ConfigurationTool.CreateNewProfile), parameter => _eyeTracker.IsConnected);
        }

        public IEnumerable<string> Profiles
        {
            get
            {
                var value = _profilesObserver.CurrentValue;
                return value != null && value.IsValid && value.Value != null ? value.Value.Cast<object>().Select(Convert.ToString).ToList() : new List<string>();
            }
        }

        public string ActiveProfile
        {
            get
            {
                var value = _activeProfileObserver.CurrentValue;
                return value != null && value.IsValid ? value.Value : null;
            }
        }

        public string EyeTrackerInformation
        {
            get { return _eyeTrackerInformation; }
            private set
            {
                _eyeTrackerInformation = value;
                NotifyPropertyChanged("EyeTrackerInformation");
            }
        }

        public ICommand RecalibrateCommand { get; private set; }

        public ICommand CreateProfileCommand { get; private set; }

        /// <summary>
        /// The eye tracker is read again each time the page is entered.
        /// </summary>
        public override void OnEnter(string source, object data = null)
        {
            base.OnEnter(source, data);
            try
            {
                var eyeTracker = _connectedEyeTrackerFactory.CreateConnectedEyeTracker();
                if (eyeTracker == null)
                {
                    EyeTrackerInformation = null;
                    return;
                }

                var info = eyeTracker.GetDeviceInfo();
                eyeTracker.Dispose();
                EyeTrackerInformation = info.model + " " + info.serial_number + " " + info.firmware_version;
            }
            catch (Exception exception)
            {
                Log.Warn("Could not read the connected eye tracker.", exception);
                EyeTrackerInformation = null;
            }
        }

        protected override void Dispose(bool disposeManaged)
        {
            if (disposeManaged)
            {
                _profilesObserver.Changed -= OnProfilesChanged;
                _activeProfileObserver.Changed -= OnActiveProfileChanged;
            }
        }

        private void OnProfilesChanged(object sender, EngineStateValue<IList> e)
        {
            NotifyPropertyChanged("Profiles");
        }

        private void OnActiveProfileChanged(object sender, EngineStateValue<string> e)
        {
            NotifyPropertyChanged("ActiveProfile");
        }
    }

    /// <summary>
    /// The Advanced page: the engine's display setup and eye tracking test, offered while eye tracking
    /// is available and no configuration tool is open; display setup only for a tracker whose display
    /// area is not fixed.
    /// </summary>
    public class AdvancedViewModel : MenuItem
    {
        private readonly Host _host;
        private readonly EngineStateObserver<bool> _hasFixedDisplayAreaObserver;
        private readonly ActiveConfigurationToolsStateObserver _activeConfigurationToolsObserver;
        private readonly IFunctionsProvider _functionsProvider;

        public AdvancedViewModel(string name, IMenuController menuController, Dictionary<string, string> tabs, IServerManager serverManager, SettingsProvider settingsProvider, ILocalizedResources localizedResources,
                                 Host host, EngineStateObserver<EyeTrackingDeviceStatus> deviceStatusObserver, EngineStateObserver<bool> hasFixedDisplayAreaObserver,
                                 ActiveConfigurationToolsStateObserver activeConfigurationToolsObserver, IFunctionsProvider functionsProvider)
            : base(name, menuController, settingsProvider, localizedResources)
        {
            Tabs = tabs;
            _host = host;
            _hasFixedDisplayAreaObserver = hasFixedDisplayAreaObserver;
            _activeConfigurationToolsObserver = activeConfigurationToolsObserver;
            _functionsProvider = functionsProvider;
            SetupDisplayCommand = new Command(parameter => Launch(ConfigurationTool.SetupDisplay), parameter => CanLaunch && !HasFixedDisplayArea);
            TestEyeTrackingCommand = new Command(parameter => Launch(ConfigurationTool.TestEyeTracking), parameter => CanLaunch);
        }

        public ICommand SetupDisplayCommand { get; private set; }

        public ICommand TestEyeTrackingCommand { get; private set; }

        public bool HasFixedDisplayArea
        {
            get
            {
                var value = _hasFixedDisplayAreaObserver.CurrentValue;
                return value != null && value.IsValid && value.Value;
            }
        }

        private bool CanLaunch
        {
            get
            {
                var tools = _activeConfigurationToolsObserver.CurrentValue;
                var isToolOpen = tools != null && tools.IsValid && tools.Value != null && tools.Value.Count > 0;
                return _functionsProvider.IsEyeTrackingAvailable && !isToolOpen;
            }
        }

        private void Launch(ConfigurationTool configurationTool)
        {
            _host.Context.LaunchConfigurationTool(configurationTool, null);
        }
    }
}
