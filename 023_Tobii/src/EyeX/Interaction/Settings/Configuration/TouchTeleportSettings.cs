/*
 * Reads and writes the touch-teleport options stored under CursorAcceleration.TouchTeleport in
 * UserSettings. Each getter parses the stored text, and each setter writes text and then raises a
 * change notification for its property so bound views re-read it. Nothing is cached, so values
 * reflect the store at every read.
 */
using System;
using System.Globalization;
using Caliburn.Micro;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class TouchTeleportSettings : PropertyChangedBase
    {
        readonly UserSettings _userSettings;

        public TouchTeleportSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }
        
        [Setting("False")]
        public bool Enabled
        {
            // Convert.ToBoolean accepts "True" or "False" in any case and returns false when the
            // stored string is null.
            get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.CursorAcceleration.TouchTeleport.Enabled)); }
            set
            {
                // bool.ToString() writes "True" or "False", which Convert.ToBoolean in the getter
                // reads back.
                _userSettings.SetSetting(x => x.CursorAcceleration.TouchTeleport.Enabled, value.ToString());
                // Raised after the write, so a handler that reads Enabled in response gets the new
                // value.
                NotifyOfPropertyChange(@"Enabled");
            }
        }

        [Setting("30")]
        public int DeadzoneRadius
        {
            // Parsed with the invariant culture, so "30" gives 30 on any machine. A decimal such
            // as "30.5" throws.
            get { return int.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.TouchTeleport.DeadzoneRadius), CultureInfo.InvariantCulture) ; }
            set
            {
                _userSettings.SetSetting(x => x.CursorAcceleration.TouchTeleport.DeadzoneRadius, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange(@"DeadzoneRadius");
            }
        }

        [Setting("True")]
        public bool VisualizationEnabled
        {
            get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.CursorAcceleration.TouchTeleport.VisualizationEnabled)); }
            set
            {
                // The same bool text round trip as Enabled.
                _userSettings.SetSetting(x => x.CursorAcceleration.TouchTeleport.VisualizationEnabled, value.ToString());
                NotifyOfPropertyChange(@"VisualizationEnabled");
            }
        }

        [Setting("50")]
        public int VisualizationDelay
        {
            // "50" gives 50. The setter formats with the same invariant culture the getter parses
            // with.
            get { return Int32.Parse(_userSettings.GetSetting(x => x.CursorAcceleration.TouchTeleport.VisualizationDelay), CultureInfo.InvariantCulture); }
            set
            {
                _userSettings.SetSetting(x => x.CursorAcceleration.TouchTeleport.VisualizationDelay, value.ToString(CultureInfo.InvariantCulture));
                NotifyOfPropertyChange(@"VisualizationDelay");
            }
        }
    }
}
