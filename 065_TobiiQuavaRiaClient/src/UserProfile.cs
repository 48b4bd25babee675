using System.Runtime.Serialization;
using Tobii.QuavaRia.Client.Utilities;

namespace Tobii.QuavaRia.Client
{
    /// <summary>
    /// A user profile: the user's calibration and interaction settings and the eye the tracker follows.
    /// </summary>
    [DataContract(Namespace = "")]
    public sealed class UserProfile : SettingsBase
    {
        internal UserProfile(Common.Settings.UserProfile serverType)
        {
            CalibrationSettings = serverType.CalibrationSettings != null ? new CalibrationSettings(serverType.CalibrationSettings) : null;
            InteractionSettings = serverType.InteractionSettings != null ? new InteractionSettings(serverType.InteractionSettings) : null;
            TrackedEye = serverType.TrackedEye.ConvertEnumToEnum<Common.Settings.TrackedEye, TrackedEye>();
        }

        [DataMember]
        public CalibrationSettings CalibrationSettings { get; set; }

        [DataMember]
        public InteractionSettings InteractionSettings { get; set; }

        [DataMember]
        public TrackedEye TrackedEye { get; set; }

        internal Common.Settings.UserProfile ToServerType()
        {
            return new Common.Settings.UserProfile
            {
                CalibrationSettings = CalibrationSettings != null ? CalibrationSettings.ToServerType() : null,
                InteractionSettings = InteractionSettings != null ? InteractionSettings.ToServerType() : null,
                TrackedEye = TrackedEye.ConvertEnumToEnum<TrackedEye, Common.Settings.TrackedEye>()
            };
        }
    }
}
