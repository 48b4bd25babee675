/*
 * Holds one on/off flag for the statistics module, stored as text through SettingsBase under the
 * name Enabled.
 */
using System;
using System.Globalization;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class StatisticsSettings : SettingsBase, IModuleSettings
    {
        public StatisticsSettings(SettingsRoot root) : base(root)
        {
        }

        [Setting("True")]
        public bool Enabled
        {
            // A null stored value reads as false, and text other than True or False throws
            // FormatException.
            get { return Convert.ToBoolean(GetPropertyValue(nameof(Enabled))); }
            set
            {
                SetPropertyValue(value.ToString(CultureInfo.InvariantCulture), nameof(Enabled));
            }
        }
    }
}
