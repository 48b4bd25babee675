/*
 * Exposes the event recorder's on/off switches: one for the recorder as a whole and one for each
 * kind of recorded event. Each switch is read through the settings root that this object is built
 * on.
 */
using Tobii.EyeX.Interaction.Settings.Framework;

namespace Tobii.EyeX.Interaction.Foundation.Settings.EventRecorder
{
    /// <summary>
    /// Configures settings for the event recorder.
    /// </summary>
    public class EventRecorderSettings : SettingsBase, IModuleSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventRecorderSettings"/> class. 
        /// </summary>
        /// <param name="root"> The root. </param>
        public EventRecorderSettings(SettingsRoot root) : base(root)
        {
        }

        /// <summary>
        /// Every switch in this class defaults to False through its Setting attribute.
        /// </summary>
        [Setting("False")]
        public bool Enabled
        {
            // The stored text is parsed on each read. bool.Parse accepts True or False in any
            // letter case and with surrounding whitespace. It throws on any other text, including
            // null.
            get { return bool.Parse(GetPropertyValue(nameof(Enabled))); }
        }

        /// <summary>
        /// The remaining switches follow the same pattern as Enabled. They differ only in the
        /// stored name, which nameof supplies.
        /// </summary>
        [Setting("False")]
        public bool MouseMove
        {
            get { return bool.Parse(GetPropertyValue(nameof(MouseMove))); }
        }

        [Setting("False")]
        public bool MouseDownUp
        {
            get { return bool.Parse(GetPropertyValue(nameof(MouseDownUp))); }
        }

        [Setting("False")]
        public bool ScreenTracked
        {
            get { return bool.Parse(GetPropertyValue(nameof(ScreenTracked))); }
        }

        [Setting("False")]
        public bool GazeLightlyFiltered
        {
            get { return bool.Parse(GetPropertyValue(nameof(GazeLightlyFiltered))); }
        }

        [Setting("False")]
        public bool GazeFixationSensitive
        {
            get { return bool.Parse(GetPropertyValue(nameof(GazeFixationSensitive))); }
        }

        [Setting("False")]
        public bool EyesPosition
        {
            get { return bool.Parse(GetPropertyValue(nameof(EyesPosition))); }
        }

        [Setting("False")]
        public bool InteractorsFocused
        {
            get { return bool.Parse(GetPropertyValue(nameof(InteractorsFocused))); }
        }

        [Setting("False")]
        public bool FeedbackGood
        {
            get { return bool.Parse(GetPropertyValue(nameof(FeedbackGood))); }
        }

        [Setting("False")]
        public bool FeedbackBad
        {
            get { return bool.Parse(GetPropertyValue(nameof(FeedbackBad))); }
        }
    }
}
