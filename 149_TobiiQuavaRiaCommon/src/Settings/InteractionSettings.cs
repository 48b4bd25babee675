using System;
using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// Interaction settings of a user profile or of one client in it. A null value is not set at that
    /// level and is taken from the level below (defaults, then profile, then client).
    /// </summary>
    [DataContract(Namespace = "")]
    public class InteractionSettings : SettingsBase
    {
        public static InteractionSettings Default
        {
            get
            {
                return new InteractionSettings
                {
                    Enabled = true,
                    DwellTime = TimeSpan.FromMilliseconds(1000),
                    HideFeedbackIndicator = false,
                    ActivationMethod = Settings.ActivationMethod.Dwell,
                    SwitchSettings = SwitchSettings.Default,
                    FeedbackSettings = FeedbackSettings.Default,
                    BlinkSettings = BlinkSettings.Default
                };
            }
        }

        [DataMember(EmitDefaultValue = false)]
        public bool? Enabled { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan? DwellTime { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool? HideFeedbackIndicator { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public ActivationMethod? ActivationMethod { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public SwitchSettings SwitchSettings { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public FeedbackSettings FeedbackSettings { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public BlinkSettings BlinkSettings { get; set; }
    }
}
