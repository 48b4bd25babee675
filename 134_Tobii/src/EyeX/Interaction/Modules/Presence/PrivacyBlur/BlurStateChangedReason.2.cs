/*
 * Reasons attached to blur-state changes, spanning presence, face recognition, input, session,
 * snooze and peeker events.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur
{
    public enum BlurStateChangedReason
    {
        /// <summary>
        /// Unknown is zero, so a default-initialized value reads as Unknown.
        /// </summary>
        Unknown = 0,

        DetectedPresence,
        DetectedAbsence,
        FaceRecognized,
        FaceUnrecognized,
        HidInput,
        OnHalt,
        OnRun,
        SessionLocked,
        SessionUnlocked,
        SessionEnded,
        SnoozeEnded,
        DisplayRequiredFlagSet,
        CollaborationMode,
        UserLookedAwayOnPeeker,
        UserLookedAwayButStillTracking,
        AutoBlurOnPeeker,
        UnBlurCanceled
    }
}
