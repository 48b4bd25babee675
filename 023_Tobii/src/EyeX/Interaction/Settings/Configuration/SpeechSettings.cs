/*
 * Reads speech-command options from UserSettings entries under the Speech path. It offers only
 * getters and no change notification, so each read returns whatever text the store holds at that
 * moment. The word-list properties return their stored text unsplit.
 */
using System;
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Settings.Configuration
{
    public class SpeechSettings
    {
        readonly UserSettings _userSettings;

        public SpeechSettings(UserSettings userSettings)
        {
            _userSettings = userSettings;
        }

        [Setting("False")]
        public bool Enabled
        {
            // Convert.ToBoolean(string) returns false for null, ignores case, and throws on any
            // other text.
            get { return Convert.ToBoolean(_userSettings.GetSetting(x => x.Speech.Enabled)); }
        }

        [Setting("80")]
        public int SpeechConfidence
        {
            // Int32.Parse is given no format provider here, so it follows the current culture's
            // number rules. "80" gives 80.
            get { return Int32.Parse(_userSettings.GetSetting(x => x.Speech.SpeechConfidence)); }
        }

        /// <summary>
        /// A comma-separated list such as "Click,Select" comes back as one string. Splitting it
        /// into separate words is left to the caller.
        /// </summary>
        [Setting("Click,Select")]
        public string GazeSelectCommandWords
        {
            get { return _userSettings.GetSetting(x => x.Speech.GazeSelectCommandWords); }
        }

        [Setting("Scroll")]
        public string GazePanCommandWords
        {
            get { return _userSettings.GetSetting(x => x.Speech.GazePanCommandWords); }
        }

        [Setting("Auto Scroll,Hands off")]
        public string GazeAutoPanCommandWords
        {
            get { return _userSettings.GetSetting(x => x.Speech.GazeAutoPanCommandWords); }
        }

        [Setting("Zoom in")]
        public string ZoomInCommandWords
        {
            get { return _userSettings.GetSetting(x => x.Speech.ZoomInCommandWords); }
        }

        [Setting("Zoom out")]
        public string ZoomOutCommandWords
        {
            get { return _userSettings.GetSetting(x => x.Speech.ZoomOutCommandWords); }
        }

        [Setting("Highlight on")]
        public string HighlightOnCommandWords
        {
            get { return _userSettings.GetSetting(x => x.Speech.HighlightOnCommandWords); }
        }

        [Setting("Highlight off")]
        public string HighlightOffCommandWords
        {
            get { return _userSettings.GetSetting(x => x.Speech.HighlightOffCommandWords); }
        }

        /// <summary>
        /// The list holds a non-ASCII word, "Exposé". Its accented character is returned exactly as
        /// it is stored.
        /// </summary>
        [Setting("Navigate,Expose,Exposé")]
        public string ExposeCommandWords
        {
            get { return _userSettings.GetSetting(x => x.Speech.ExposeCommandWords); }
        }
    }
}
