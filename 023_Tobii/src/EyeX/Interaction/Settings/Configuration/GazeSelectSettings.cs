/*
 * Holds two boolean flags for gaze select, an on/off switch and a debug highlight switch, each
 * stored as text through SettingsBase under its property's name.
 */
using System;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    /// <summary>
    /// Configuration settings for GazeSelect.
    /// </summary>
    public class GazeSelectSettings : SettingsBase
    {
        public GazeSelectSettings(SettingsRoot settingsRoot) : base(settingsRoot)
        {
        }

        [Setting("False")]
        public bool Enabled
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            // bool.ToString yields True or False, which Convert.ToBoolean reads back regardless of
            // case.
            set { SetPropertyValue(value.ToString(), nameof(Enabled)); }
        }

        [Setting("False")]
        public bool UseDebugHighlight
        {
            get { return Convert.ToBoolean(GetPropertyValue(nameof(UseDebugHighlight))); }
            set { SetPropertyValue(value.ToString(), nameof(UseDebugHighlight)); }
        }
    }
}
