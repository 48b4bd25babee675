using System.Runtime.Serialization;
using System.Windows;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// How the track status window is shown. A new instance is empty; SetDefaultValues fills in the defaults.
    /// </summary>
    [DataContract(Namespace = "")]
    public class TrackStatusSettings : SettingsBase
    {
        [DataMember]
        public Rect TrackStatusArea { get; set; }

        [DataMember]
        public double LeftEyeDiopter { get; set; }

        [DataMember]
        public double RightEyeDiopter { get; set; }

        [DataMember]
        public bool IsInteractive { get; set; }

        [DataMember]
        public bool UsePersistedSizeAndLocation { get; set; }

        public void SetDefaultValues()
        {
            TrackStatusArea = new Rect(0, 0, 320, 240);
            LeftEyeDiopter = 0;
            RightEyeDiopter = 0;
            IsInteractive = true;
            UsePersistedSizeAndLocation = true;
        }
    }
}
