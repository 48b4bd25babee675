/*
 * Privacy blur states, from Normal through pending and blurred states to Snoozed.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur
{
    public enum PrivacyBlurState
    {
        Normal = 0,
        Locked,
        PendingBlur,
        Blurred,
        BlurredWithFaceId,
        PendingUnBlur,
        Snoozed
    }
}
