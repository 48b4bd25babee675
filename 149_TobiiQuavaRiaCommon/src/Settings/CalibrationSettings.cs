using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// How a calibration is run. A new instance holds the defaults.
    /// </summary>
    [DataContract(Namespace = "")]
    public class CalibrationSettings : SettingsBase
    {
        public CalibrationSettings()
        {
            BackgroundColor = Colors.Black;
            StimulusColor = Colors.Red;
            StimulusSize = CalibrationStimulusSize.Medium;
            StimulusSpeed = CalibrationStimulusSpeed.Medium;
            CalibrationArea = new Rect(0, 0, 1, 1);
            AnimateStimuli = true;
            ShowResultDialog = true;
            ShowErrorDialog = true;
        }

        [DataMember] public Color BackgroundColor { get; set; }
        [DataMember] public CalibrationStimulusType StimulusType { get; set; }
        [DataMember] public CalibrationStimulusSize StimulusSize { get; set; }
        [DataMember] public CalibrationStimulusSpeed StimulusSpeed { get; set; }
        [DataMember] public Color StimulusColor { get; set; }
        [DataMember] public string PrimaryImageStimulusPath { get; set; }
        [DataMember] public string SecondaryImageStimulusPath { get; set; }
        [DataMember] public string PrimaryVideoStimulusPath { get; set; }
        [DataMember] public string SecondaryVideoStimulusPath { get; set; }
        [DataMember] public Rect CalibrationArea { get; set; }
        [DataMember] public bool AnimateStimuli { get; set; }
        [DataMember] public CalibrationPattern Pattern { get; set; }
        [DataMember] public bool UseManualStepping { get; set; }
        [DataMember] public CalibrationSoundFeedback SoundFeedback { get; set; }
        [DataMember] public bool ShowResultDialog { get; set; }
        [DataMember] public bool IsResultDialogInteractive { get; set; }
        [DataMember] public bool ShowErrorDialog { get; set; }
        [DataMember] public bool UseUserPositioningGuide { get; set; }
        [DataMember] public int UserPositioningGuideTimeout { get; set; }
        [DataMember] public bool RandomizePoints { get; set; }
    }
}
