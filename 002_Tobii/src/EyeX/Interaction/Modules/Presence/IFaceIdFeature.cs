using Tobii.EyeX.Interaction.Foundation;

namespace Tobii.EyeX.Interaction.Modules.Presence
{
    /// <summary>
    /// Marker interface for the Face Id. Used to register it into the Feature toggler.
    /// </summary>
    public interface IFaceIdFeature : IKnowIfRunning
    {
        /// <summary>
        /// Tells whether the user must enroll the face again.
        /// </summary>
        bool IsReEnrollmentNeeded { get; }
    }
}
