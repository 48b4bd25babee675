namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
    using System;
    using System.Globalization;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
    using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
    using Tobii.EyeX.Interaction.Settings.Framework;

    /// <summary>
    /// Without this license SnapAssist is not available at all.
    /// </summary>
    [LicenseConstraint(LicenseGuid = "01fab9b5-8654-4598-b785-38299d977f7a",
        TrueValue = ConstraintLevel.Enabled,
        FalseValue = ConstraintLevel.NotAvailable)]
    public class SnapAssistSettings : SettingsBase, IFeatureSettings
    {
        public SnapAssistSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the SnapAssist feature is running when the
        /// AppSwitcher module is active.
        /// </summary>
        [Setting("True",
            SecondaryKey = "_windows_snapassist_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(Enabled));
            }
        }

        /// <summary>
        /// Gets or sets the time in milliseconds to wait between SnapAssist window appearing
        /// and until observing gaze gaze values.
        /// Set to 0 to deactivate.
        /// </summary>
        [Setting("200")]
        public int SnapAssistFeatureDelayTime
        {
            // A value of 0 turns the delay off; negative values are not checked here.
            get { return Int32.Parse(GetPropertyValue(nameof(SnapAssistFeatureDelayTime))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(SnapAssistFeatureDelayTime));
            }
        }

        /// <summary>
        /// Gets or sets the time in milliseconds to set GazeAware ON for SnapAssist.
        /// Set to 0 to deactivate.
        /// </summary>
        [Setting("300")]
        public int SnapAssistFeatureGazeStartDelayTime
        {
            // With the defaults, gaze is watched from 200 ms after the window appears, and focus
            // is set after a further 300 ms.
            get { return Int32.Parse(GetPropertyValue(nameof(SnapAssistFeatureGazeStartDelayTime))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(SnapAssistFeatureGazeStartDelayTime));
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether the SnapAssist feature should mark
        /// windows belonging to the same process as focused . This mimics the built-in
        /// Windows behavior.
        /// </summary>
        [Setting("True")]
        public bool WindowsHighlightsEnabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(WindowsHighlightsEnabled))); }
            set {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), nameof(WindowsHighlightsEnabled));
            }
        }
        /// <summary>
        /// Gets or sets the time for when SnapAssist resumes automatic switching after user
        /// explicitly sets new focus using the mouse. Automatic switching is stopped when
        /// focus is set by explicit user action.
        /// </summary>
        [Setting("1500")]
        public int ResumeChangeFocusTime
        {
            // 1500 ms, the same default as in AltTab, though the two settings are stored
            // separately.
            get { return Int32.Parse(GetPropertyValue(nameof(ResumeChangeFocusTime))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture),
                    nameof(ResumeChangeFocusTime));
            }
        }
    }
}
