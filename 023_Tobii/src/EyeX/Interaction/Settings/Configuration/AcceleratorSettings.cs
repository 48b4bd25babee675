/*
 * Exposes accelerator options as typed properties backed by string values in UserSettings, and
 * owns the accelerated-applications settings built on the same store. Each getter reads the stored
 * text through an expression naming the setting and converts it; each setter writes the value's
 * string form and raises a property-change notification for bindings. Any settings update calls
 * Refresh, which tells bindings that every property may have changed. The Setting attributes carry
 * each option's default as a string.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    /// <summary>
    /// PropertyChangedBase from Caliburn.Micro supplies NotifyOfPropertyChange and Refresh.
    /// </summary>
    public class AcceleratorSettings : PropertyChangedBase, IAcceleratorSettings
    {
        private readonly UserSettings _userSettings;

        public AcceleratorSettings(UserSettings userSettings)
        {
            // Built on the same settings object; it subscribes its own handler to SettingsUpdated
            // and loads the application list straight away.
            AcceleratedApplications = new AcceleratedApplicationsSettings(userSettings);

            _userSettings             =  userSettings;
            // Refresh raises a change notification for all properties, so bound views re-read
            // every value after any settings update.
            _userSettings.SettingsUpdated += (sender, args) => Refresh();
        }

        [Setting("True")]
        public bool Enabled
        {
            // GetSetting returns the stored text, as ShowTentativeHighlightDefault shows, and
            // Convert.ToBoolean accepts "True" or "False" in any case.
            get { return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Accelerator.Enabled)); }
            set
            {
                // bool.ToString writes "True" or "False", the same form as the default in the
                // attribute.
                _userSettings.SetSetting<bool>(x => x.Accelerator.Enabled, value.ToString());
                NotifyOfPropertyChange("Enabled");
            }
        }

        [Setting("False")]
        public bool EnabledInteractiveElementDetection
        {
            get
            {
                return
                    Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Accelerator.EnabledInteractiveElementDetection));
            }
            set
            {
                _userSettings.SetSetting<bool>(x => x.Accelerator.EnabledInteractiveElementDetection, value.ToString());
                NotifyOfPropertyChange("EnabledInteractiveElementDetection");
            }
        }

        /// <summary>
        /// Read-only here, so this value changes only through the store.
        /// </summary>
        [Setting("True")]
        public bool EnableActivateHighlight
        {
            get { return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Accelerator.EnableActivateHighlight)); }
        }

        [Setting("ScrollLock")]
        public string InteractorVisualizerToggleKey
        {
            get { return _userSettings.GetSetting<string>(x => x.Accelerator.InteractorVisualizerToggleKey); }
        }

        [Setting("False")]
        public bool HasShownChromePluginNotification
        {
            get { return Convert.ToBoolean(_userSettings.GetSetting<bool>(x => x.Accelerator.HasShownChromePluginNotification)); }
            set
            {
                _userSettings.SetSetting<bool>(x => x.Accelerator.HasShownChromePluginNotification, value.ToString());
                NotifyOfPropertyChange("HasShownChromePluginNotification");
            }
        }

        [Setting("False")]
        public bool EnableAcceleratorPerformanceStatistics
        {
            get
            {
                return
                    Convert.ToBoolean(_userSettings.GetSetting<bool>(
                        x => x.Accelerator.EnableAcceleratorPerformanceStatistics));
            }
            set
            {
                _userSettings.SetSetting<bool>(
                    x => x.Accelerator.EnableAcceleratorPerformanceStatistics, value.ToString());
                NotifyOfPropertyChange("EnableAcceleratorPerformanceStatistics");
            }
        }

        [Setting("False")]
        public bool EnableProcessesPerformanceStatistics
        {
            get
            {
                return
                    Convert.ToBoolean(_userSettings.GetSetting<bool>(
                        x => x.Accelerator.EnableProcessesPerformanceStatistics));
            }
            set
            {
                _userSettings.SetSetting<bool>(
                    x => x.Accelerator.EnableProcessesPerformanceStatistics, value.ToString());
                NotifyOfPropertyChange("EnableProcessesPerformanceStatistics");
            }
        }

        public bool EnableLatencyStatistics
        {
            get
            {
                return
                    Convert.ToBoolean(_userSettings.GetSetting<bool>(
                        x => x.Accelerator.EnableLatencyStatistics));
            }
            set
            {
                _userSettings.SetSetting<bool>(
                    x => x.Accelerator.EnableLatencyStatistics, value.ToString());
                NotifyOfPropertyChange("EnableLatencyStatistics");
            }
        }

        [Setting("500")]
        public int LatencyRecordingFrequency
        {
            get
            {
                // A stored value that is not a whole number makes Convert.ToInt32 throw
                // FormatException.
                return
                    Convert.ToInt32(_userSettings.GetSetting<int>(
                        x => x.Accelerator.LatencyRecordingFrequency));
            }
            set
            {
                _userSettings.SetSetting<int>(
                    x => x.Accelerator.LatencyRecordingFrequency, value.ToString());
                NotifyOfPropertyChange("LatencyRecordingFrequency");
            }
        }
        
        /// <summary>
        /// Stored as the enum member's name and parsed case-insensitively by
        /// TentativeHighlightConditionFromString.
        /// </summary>
        [Setting("Never")]
        public TentativeHighlightCondition ShowTentativeHighlightDefault
        {
            get
            {
                var conditionString = _userSettings.GetSetting<TentativeHighlightCondition>(x => x.Accelerator.ShowTentativeHighlightDefault);
                return TentativeHighlightConditionFromString(conditionString);
            }
        }

        [Setting("23")]
        public int TentativeHighlightMinSizeConstraintMm
        {
            get
            {
                return Convert.ToInt32(_userSettings.GetSetting<int>(t => t.Accelerator.TentativeHighlightMinSizeConstraintMm));
            }
        }

        [Setting("0.5")]
        public double TentativeBorderWhiteOpacity
        {
            // Parsed with the invariant culture to match what the setter writes and the "0.5"
            // default, so a culture that uses a comma as decimal separator does not misread it.
            get { return Convert.ToDouble(_userSettings.GetSetting<double>(x => x.Accelerator.TentativeBorderWhiteOpacity), CultureInfo.InvariantCulture); }
            set
            {
                // Stored with the invariant culture, so the decimal separator is always a dot,
                // matching the default "0.5".
                _userSettings.SetSetting<double>(x => x.Accelerator.TentativeBorderWhiteOpacity, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange("TentativeBorderWhiteOpacity");
            }
        }

        /// <summary>
        /// Assigned only in the constructor.
        /// </summary>
        public IAcceleratedApplicationsSettings AcceleratedApplications { get; private set; }

        /// <summary>
        /// Disposes only the application settings, which unsubscribes their handler from the store.
        /// </summary>
        public void Dispose()
        {
            AcceleratedApplications.Dispose();
        }

        /// <summary>
        /// Lowercases the input before matching, so "OnlyForBigEnough" becomes "onlyforbigenough"
        /// and maps to OnlyForBigEnough. Any other text throws NotImplementedException, which
        /// surfaces from the getter.
        /// </summary>
        private TentativeHighlightCondition TentativeHighlightConditionFromString(string input)
        {
            switch (input.ToLowerInvariant())
            {
                case "always": return TentativeHighlightCondition.Always;
                case "never": return TentativeHighlightCondition.Never;
                case "onlyforbigenough": return TentativeHighlightCondition.OnlyForBigEnough;
                default: throw new NotImplementedException(string.Format("Enum value '{0}' is unsupported", input));
            }
        }
    }
}
