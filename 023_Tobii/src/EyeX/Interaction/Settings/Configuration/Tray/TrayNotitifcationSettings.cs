/*
 * Declares two read-only tray notification timing values, parsed from stored text with
 * Int32.Parse.
 */
using System;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration.Tray
{
    /// <summary>
    /// Timing settings for the tray notification
    /// </summary>
    public class TrayNotitifcationSettings : SettingsBase
    {
        #region Constructors

        public TrayNotitifcationSettings() : base(null)
        {
            
        }
        public TrayNotitifcationSettings(SettingsRoot root) : base(root)
        {
            
        }
        
        #endregion

        #region Properties

        [Setting("240")]
        public int MinDelaySinceLastLaunchMinutes
        {
            // Int32.Parse uses the current culture and throws on null or non-numeric text, whereas
            // Convert.ToInt32 returns 0 for null.
            get { return Int32.Parse(GetPropertyValue("MinDelaySinceLastLaunchMinutes")); }
        }

        /// <summary>
        /// 1440 minutes is 24 hours, six times the 240-minute delay since the last launch.
        /// </summary>
        [Setting("1440")]
        public int MinDelaySinceFirstLaunchMinutes
        {
            get { return Int32.Parse(GetPropertyValue("MinDelaySinceFirstLaunchMinutes")); }
        }

        #endregion
    }
}
