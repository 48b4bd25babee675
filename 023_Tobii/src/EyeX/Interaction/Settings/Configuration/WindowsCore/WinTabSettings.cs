/*
 * Holds the tab-switching feature's settings: switches, delay times in whole numbers and a
 * highlights flag. Each value is stored as text under its own key. Availability is tied to an
 * upper bound on the Windows release; a failing check makes the feature NotAvailable.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl.ConstraintAttributes;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.WindowsCore
{
    /// <summary>
    /// Only FalseValue is given here, so the level for a passing check comes from the attribute's
    /// own default.
    /// </summary>
    [WindowsReleaseConstraint(WindowsUpperReleaseConstraint = 16299,
        FalseValue = AvailabilityControl.ConstraintLevel.NotAvailable)]
    public class WinTabSettings : SettingsBase, IFeatureSettings
    {
        public WinTabSettings(SettingsRoot settingsRoot)
            : base(settingsRoot)
        { }
        
        [Setting("True", SecondaryKey = "_windows_wintab_enabled")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("Enabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "Enabled"); }
        }

        [Setting("200")]
        public int DelayTime
        {
            // Int32.Parse throws when the stored text is null or not numeric, whereas
            // Convert.ToInt32 returns 0 for null. It also uses the current culture, which plain
            // digits such as "200" are unaffected by.
            get { return Int32.Parse(GetPropertyValue("DelayTime")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "DelayTime"); }
        }

        [Setting("300")]
        public int GazeStartDelayTime
        {
            get { return Int32.Parse(GetPropertyValue("GazeStartDelayTime")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "GazeStartDelayTime"); }
        }

        /// <summary>
        /// Defaults to off, while the other switches in this class default to "True".
        /// </summary>
        [Setting("False")]
        public bool DirectActivation
        {
            get { return Convert.ToBoolean(GetPropertyValue("DirectActivation")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "DirectActivation"); }
        }

        [Setting("True")]
        public bool WindowsHighlightsEnabled
        {
            get { return Convert.ToBoolean(GetPropertyValue("WindowsHighlightsEnabled")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "WindowsHighlightsEnabled"); }
        }

        /// <summary>
        /// Read with Int32.Parse like the delay values above, so the same rules on null and
        /// non-numeric text apply; the default "1500" reads as 1500.
        /// </summary>
        [Setting("1500")]
        public int ResumeChangeFocusTime
        {
            get { return Int32.Parse(GetPropertyValue("ResumeChangeFocusTime")); }
            set { SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), "ResumeChangeFocusTime"); }
        }
    }
}
