/*
 * Declares on/off flags for an event recorder: an Enabled flag and flags named after kinds of
 * events. Each flag carries a Setting attribute with "False" and is read by name. Unlike the
 * emulation settings, these return a plain bool through bool.Parse, which throws FormatException
 * on text that is not a boolean instead of giving null.
 */
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Core.Settings.EventRecorder
{
    public class EventRecorderSettings : SettingsBase, IModuleSettings
    {
        public EventRecorderSettings(SettingsRoot root)
            : base(root)
        {
        }

        [Setting("False")]
        public bool Enabled => bool.Parse(GetPropertyValue("Enabled"));

        /// <summary>
        /// In every flag here, the name passed to GetPropertyValue equals the property name, so a
        /// renamed property needs its string changed too.
        /// </summary>
        [Setting("False")]
        public bool MouseMove => bool.Parse(GetPropertyValue("MouseMove"));

        [Setting("False")]
        public bool MouseDownUp => bool.Parse(GetPropertyValue("MouseDownUp"));

        [Setting("False")]
        public bool ScreenTracked => bool.Parse(GetPropertyValue("ScreenTracked"));

        [Setting("False")]
        public bool GazeLightlyFiltered => bool.Parse(GetPropertyValue("GazeLightlyFiltered"));

        [Setting("False")]
        public bool GazeFixationSensitive => bool.Parse(GetPropertyValue("GazeFixationSensitive"));

        [Setting("False")]
        public bool EyesPosition => bool.Parse(GetPropertyValue("EyesPosition"));

        [Setting("False")]
        public bool InteractorsFocused => bool.Parse(GetPropertyValue("InteractorsFocused"));

        [Setting("False")]
        public bool TouchpadSynapticsState => bool.Parse(GetPropertyValue("TouchpadSynapticsState"));

        [Setting("False")]
        public bool TouchpadSynapticsTouchClick => bool.Parse(GetPropertyValue("TouchpadSynapticsTouchClick"));

        [Setting("False")]
        public bool TouchpadPtpDriverEvent => bool.Parse(GetPropertyValue("TouchpadPtpDriverEvent"));

        [Setting("False")]
        public bool FeedbackGood => bool.Parse(GetPropertyValue("FeedbackGood"));

        /// <summary>
        /// Parsing ignores case, so "false" or "FALSE" are read the same as "False".
        /// </summary>
        [Setting("False")]
        public bool FeedbackBad => bool.Parse(GetPropertyValue("FeedbackBad"));
    }
}
