namespace ZalreRia.EyeAssist.Client.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows.Input;
    using Interaction;
    using Server;
    using SharedComponents.Extensions;
    using Taskbar;

    /// <summary>
    /// The EyeAssist programs' settings, which the server keeps for all of them. A value is read from the
    /// server once and then kept; the server tells every client of each change, which updates the kept
    /// value and raises the setting's Changed event (also in the client that made the change). A setting
    /// the server has no value for, or that cannot be read while disconnected, has its default.
    /// </summary>
    public class SettingsProvider
    {
        private readonly IServerManager _serverManager;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, Action<string>> _changeHandlers = new Dictionary<string, Action<string>>();

        public SettingsProvider(IServerManager serverManager)
        {
            _serverManager = serverManager;
            OnChange(nameof(ConsoleProcessId), () => ConsoleProcessIdChanged);
            OnChange(nameof(GlobalActivationMethod), () => GlobalActivationMethodChanged);
            OnChange(nameof(GlobalSwitchActivationKeyboardKey), () => GlobalSwitchActivationKeyboardKeyChanged);
            OnChange(nameof(GlobalKeyboardDwellTime), () => GlobalKeyboardDwellTimeChanged);
            OnChange(nameof(GlobalInteractionDwellTime), () => GlobalInteractionDwellTimeChanged);
            OnChange(nameof(GlobalMouseClickDelayMouseUp), () => GlobalMouseClickDelayMouseUpChanged);
            OnChange(nameof(GlobalPause), () => GlobalPauseChanged);
            OnChange(nameof(ContinuousDwellActivationEnabled), () => ContinuousDwellActivationEnabledChanged);
            OnChange(nameof(DwellFeedbackType), () => DwellFeedbackTypeChanged);
            OnChange(nameof(MinimizeControllerOnStartup), () => MinimizeControllerOnStartupChanged);
            OnChange(nameof(ConfigGuideHasRun), () => ConfigGuideHasRunChanged);
            OnChange(nameof(ConfigGuideHasBeenCompleted), () => ConfigGuideHasBeenCompletedChanged);
            OnChange(nameof(SuppressedNotifications), () => SuppressedNotificationsChanged);
            OnChange(nameof(WindowsControlAutoStartWithWindows), () => WindowsControlAutoStartWithWindowsChanged);
            OnChange(nameof(WindowsControlBypassZoom), () => WindowsControlBypassZoomChanged);
            OnChange(nameof(WindowsControlKeyboardSound), () => WindowsControlKeyboardSoundChanged);
            OnChange(nameof(WindowsControlMaximizeExpandableTasks), () => WindowsControlMaximizeExpandableTasksChanged);
            OnChange(nameof(WindowsControlSecondarySelectionEnabled), () => WindowsControlSecondarySelectionEnabledChanged);
            OnChange(nameof(WindowsControlTertiarySelectionEnabled), () => WindowsControlTertiarySelectionEnabledChanged);
            OnChange(nameof(WindowsControlUseWordPrediction), () => WindowsControlUseWordPredictionChanged);
            OnChange(nameof(WindowsControlStandardScalingVelocity), () => WindowsControlStandardScalingVelocityChanged);
            OnChange(nameof(WindowsControlStandardZoomDuration), () => WindowsControlStandardZoomDurationChanged);
            OnChange(nameof(WindowsControlHighPrecisionScalingVelocity), () => WindowsControlHighPrecisionScalingVelocityChanged);
            OnChange(nameof(WindowsControlHighPrecisionZoomDuration), () => WindowsControlHighPrecisionZoomDurationChanged);
            OnChange(nameof(WindowsControlKeyboardLanguageFilePath), () => WindowsControlKeyboardLanguageFilePathChanged);
            OnChange(nameof(WindowsControlKeyboardSize), () => WindowsControlKeyboardSizeChanged);
            OnChange(nameof(WindowsControlTaskVisibility), () => WindowsControlTaskVisibilityChanged);
            OnChange(nameof(WindowsControlTaskbarSize), () => WindowsControlTaskbarSizeChanged);
            OnChange(nameof(WindowsControlGazeAutoHideTaskbar), () => WindowsControlGazeAutoHideTaskbarChanged);
            OnChange(nameof(WindowsControlSwitchAutoHideTaskbar), () => WindowsControlSwitchAutoHideTaskbarChanged);
            OnChange(nameof(WindowsControlShowTrackStatusInTaskbar), () => WindowsControlShowTrackStatusInTaskbarChanged);
            OnChange(nameof(WindowsControlGatherStatisticsEnabled), () => WindowsControlGatherStatisticsEnabledChanged);

            _serverManager.SettingChanged += OnSettingChanged;
            _serverManager.CommunicationStateChanged += OnCommunicationStateChanged;
        }

        public event EventHandler<SettingsChangedEventArgs<int>> ConsoleProcessIdChanged;
        public event EventHandler<SettingsChangedEventArgs<ActivationMethod>> GlobalActivationMethodChanged;
        public event EventHandler<SettingsChangedEventArgs<Key>> GlobalSwitchActivationKeyboardKeyChanged;
        public event EventHandler<SettingsChangedEventArgs<int>> GlobalKeyboardDwellTimeChanged;
        public event EventHandler<SettingsChangedEventArgs<int>> GlobalInteractionDwellTimeChanged;
        public event EventHandler<SettingsChangedEventArgs<int>> GlobalMouseClickDelayMouseUpChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> GlobalPauseChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> ContinuousDwellActivationEnabledChanged;
        public event EventHandler<SettingsChangedEventArgs<DwellFeedbackType>> DwellFeedbackTypeChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> MinimizeControllerOnStartupChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> ConfigGuideHasRunChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> ConfigGuideHasBeenCompletedChanged;
        public event EventHandler<SettingsChangedEventArgs<SuppressedNotifications>> SuppressedNotificationsChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlAutoStartWithWindowsChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlBypassZoomChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlKeyboardSoundChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlMaximizeExpandableTasksChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlSecondarySelectionEnabledChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlTertiarySelectionEnabledChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlUseWordPredictionChanged;
        public event EventHandler<SettingsChangedEventArgs<double>> WindowsControlStandardScalingVelocityChanged;
        public event EventHandler<SettingsChangedEventArgs<int>> WindowsControlStandardZoomDurationChanged;
        public event EventHandler<SettingsChangedEventArgs<double>> WindowsControlHighPrecisionScalingVelocityChanged;
        public event EventHandler<SettingsChangedEventArgs<int>> WindowsControlHighPrecisionZoomDurationChanged;
        public event EventHandler<SettingsChangedEventArgs<string>> WindowsControlKeyboardLanguageFilePathChanged;
        public event EventHandler<SettingsChangedEventArgs<int>> WindowsControlKeyboardSizeChanged;
        public event EventHandler<SettingsChangedEventArgs<string>> WindowsControlTaskVisibilityChanged;
        public event EventHandler<SettingsChangedEventArgs<TaskbarSize>> WindowsControlTaskbarSizeChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlGazeAutoHideTaskbarChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlSwitchAutoHideTaskbarChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlShowTrackStatusInTaskbarChanged;
        public event EventHandler<SettingsChangedEventArgs<bool>> WindowsControlGatherStatisticsEnabledChanged;

        public int ConsoleProcessId
        {
            get { return Get(nameof(ConsoleProcessId), 0); }
            set { Set(nameof(ConsoleProcessId), value); }
        }

        public ActivationMethod GlobalActivationMethod
        {
            get { return Get(nameof(GlobalActivationMethod), ActivationMethod.DwellControl); }
            set { Set(nameof(GlobalActivationMethod), value); }
        }

        public Key GlobalSwitchActivationKeyboardKey
        {
            get { return Get(nameof(GlobalSwitchActivationKeyboardKey), Key.Space); }
            set { Set(nameof(GlobalSwitchActivationKeyboardKey), value); }
        }

        public int GlobalKeyboardDwellTime
        {
            get { return Get(nameof(GlobalKeyboardDwellTime), 825); }
            set { Set(nameof(GlobalKeyboardDwellTime), value); }
        }

        public int GlobalInteractionDwellTime
        {
            get { return Get(nameof(GlobalInteractionDwellTime), 1000); }
            set { Set(nameof(GlobalInteractionDwellTime), value); }
        }

        public int GlobalMouseClickDelayMouseUp
        {
            get { return Get(nameof(GlobalMouseClickDelayMouseUp), 0); }
            set { Set(nameof(GlobalMouseClickDelayMouseUp), value); }
        }

        public bool GlobalPause
        {
            get { return Get(nameof(GlobalPause), false); }
            set { Set(nameof(GlobalPause), value); }
        }

        public bool ContinuousDwellActivationEnabled
        {
            get { return Get(nameof(ContinuousDwellActivationEnabled), false); }
            set { Set(nameof(ContinuousDwellActivationEnabled), value); }
        }

        public DwellFeedbackType DwellFeedbackType
        {
            get { return Get(nameof(DwellFeedbackType), DwellFeedbackType.ShrinkingCircle); }
            set { Set(nameof(DwellFeedbackType), value); }
        }

        public bool MinimizeControllerOnStartup
        {
            get { return Get(nameof(MinimizeControllerOnStartup), false); }
            set { Set(nameof(MinimizeControllerOnStartup), value); }
        }

        public bool ConfigGuideHasRun
        {
            get { return Get(nameof(ConfigGuideHasRun), false); }
            set { Set(nameof(ConfigGuideHasRun), value); }
        }

        public bool ConfigGuideHasBeenCompleted
        {
            get { return Get(nameof(ConfigGuideHasBeenCompleted), false); }
            set { Set(nameof(ConfigGuideHasBeenCompleted), value); }
        }

        public SuppressedNotifications SuppressedNotifications
        {
            get { return Get(nameof(SuppressedNotifications), new SuppressedNotifications()); }
            set { Set(nameof(SuppressedNotifications), value); }
        }

        public bool WindowsControlAutoStartWithWindows
        {
            get { return Get(nameof(WindowsControlAutoStartWithWindows), false); }
            set { Set(nameof(WindowsControlAutoStartWithWindows), value); }
        }

        public bool WindowsControlBypassZoom
        {
            get { return Get(nameof(WindowsControlBypassZoom), false); }
            set { Set(nameof(WindowsControlBypassZoom), value); }
        }

        public bool WindowsControlKeyboardSound
        {
            get { return Get(nameof(WindowsControlKeyboardSound), false); }
            set { Set(nameof(WindowsControlKeyboardSound), value); }
        }

        public bool WindowsControlMaximizeExpandableTasks
        {
            get { return Get(nameof(WindowsControlMaximizeExpandableTasks), false); }
            set { Set(nameof(WindowsControlMaximizeExpandableTasks), value); }
        }

        public bool WindowsControlSecondarySelectionEnabled
        {
            get { return Get(nameof(WindowsControlSecondarySelectionEnabled), false); }
            set { Set(nameof(WindowsControlSecondarySelectionEnabled), value); }
        }

        public bool WindowsControlTertiarySelectionEnabled
        {
            get { return Get(nameof(WindowsControlTertiarySelectionEnabled), false); }
            set { Set(nameof(WindowsControlTertiarySelectionEnabled), value); }
        }

        public bool WindowsControlUseWordPrediction
        {
            get { return Get(nameof(WindowsControlUseWordPrediction), false); }
            set { Set(nameof(WindowsControlUseWordPrediction), value); }
        }

        public double WindowsControlStandardScalingVelocity
        {
            get { return Get(nameof(WindowsControlStandardScalingVelocity), 4.0); }
            set { Set(nameof(WindowsControlStandardScalingVelocity), value); }
        }

        public int WindowsControlStandardZoomDuration
        {
            get { return Get(nameof(WindowsControlStandardZoomDuration), 1400); }
            set { Set(nameof(WindowsControlStandardZoomDuration), value); }
        }

        public double WindowsControlHighPrecisionScalingVelocity
        {
            get { return Get(nameof(WindowsControlHighPrecisionScalingVelocity), 3.2); }
            set { Set(nameof(WindowsControlHighPrecisionScalingVelocity), value); }
        }

        public int WindowsControlHighPrecisionZoomDuration
        {
            get { return Get(nameof(WindowsControlHighPrecisionZoomDuration), 2800); }
            set { Set(nameof(WindowsControlHighPrecisionZoomDuration), value); }
        }

        public string WindowsControlKeyboardLanguageFilePath
        {
            get { return Get(nameof(WindowsControlKeyboardLanguageFilePath), string.Empty); }
            set { Set(nameof(WindowsControlKeyboardLanguageFilePath), value); }
        }

        public int WindowsControlKeyboardSize
        {
            get { return Get(nameof(WindowsControlKeyboardSize), 33); }
            set { Set(nameof(WindowsControlKeyboardSize), value); }
        }

        public string WindowsControlTaskVisibility
        {
            get { return Get(nameof(WindowsControlTaskVisibility), string.Empty); }
            set { Set(nameof(WindowsControlTaskVisibility), value); }
        }

        public TaskbarSize WindowsControlTaskbarSize
        {
            get { return Get(nameof(WindowsControlTaskbarSize), TaskbarSize.Small); }
            set { Set(nameof(WindowsControlTaskbarSize), value); }
        }

        public bool WindowsControlGazeAutoHideTaskbar
        {
            get { return Get(nameof(WindowsControlGazeAutoHideTaskbar), false); }
            set { Set(nameof(WindowsControlGazeAutoHideTaskbar), value); }
        }

        public bool WindowsControlSwitchAutoHideTaskbar
        {
            get { return Get(nameof(WindowsControlSwitchAutoHideTaskbar), false); }
            set { Set(nameof(WindowsControlSwitchAutoHideTaskbar), value); }
        }

        public bool WindowsControlShowTrackStatusInTaskbar
        {
            get { return Get(nameof(WindowsControlShowTrackStatusInTaskbar), true); }
            set { Set(nameof(WindowsControlShowTrackStatusInTaskbar), value); }
        }

        public bool WindowsControlGatherStatisticsEnabled
        {
            get { return Get(nameof(WindowsControlGatherStatisticsEnabled), false); }
            set { Set(nameof(WindowsControlGatherStatisticsEnabled), value); }
        }

        internal static string ToText(object value)
        {
            return value is IFormattable formattable && !(value is Enum) ? formattable.ToString(null, CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static T FromText<T>(string text)
        {
            var type = typeof(T);
            if (type.IsEnum)
            {
                return (T)Enum.Parse(type, text);
            }

            if (type == typeof(SuppressedNotifications))
            {
                return (T)(object)SuppressedNotifications.Parse(text);
            }

            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private T Get<T>(string name, T defaultValue)
        {
            lock (_values)
            {
                object value;
                if (_values.TryGetValue(name, out value))
                {
                    return (T)value;
                }
            }

            var text = _serverManager.GetSetting(name);
            if (text == null)
            {
                return defaultValue;
            }

            var parsed = FromText<T>(text);
            lock (_values)
            {
                _values[name] = parsed;
            }

            return parsed;
        }

        private void Set<T>(string name, T value)
        {
            lock (_values)
            {
                _values[name] = value;
            }

            _serverManager.SetSetting(name, ToText(value));
        }

        private void OnChange<T>(string name, Func<EventHandler<SettingsChangedEventArgs<T>>> changed)
        {
            _changeHandlers[name] = text =>
            {
                var value = FromText<T>(text);
                lock (_values)
                {
                    _values[name] = value;
                }

                changed().Raise(this, new SettingsChangedEventArgs<T>(value));
            };
        }

        private void OnSettingChanged(object sender, SettingChangedEventArgs e)
        {
            Action<string> handler;
            if (_changeHandlers.TryGetValue(e.Name, out handler))
            {
                handler(e.Value);
            }
        }

        /// <summary>
        /// Kept values are dropped on reconnecting, since the server may have changed meanwhile.
        /// </summary>
        private void OnCommunicationStateChanged(object sender, CommunicationStateChangedEventArgs e)
        {
            if (e.IsConnected)
            {
                lock (_values)
                {
                    _values.Clear();
                }
            }
        }
    }
}
