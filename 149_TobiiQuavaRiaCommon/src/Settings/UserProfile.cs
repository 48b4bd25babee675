using System.Runtime.Serialization;

namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// The settings the server keeps for one user profile.
    /// </summary>
    [DataContract(Namespace = "")]
    public class UserProfile : SettingsBase
    {
        [DataMember] public CalibrationSettings CalibrationSettings { get; set; }
        [DataMember] public InteractionSettings InteractionSettings { get; set; }
        [DataMember] public TrackedEye TrackedEye { get; set; }
    }
}
