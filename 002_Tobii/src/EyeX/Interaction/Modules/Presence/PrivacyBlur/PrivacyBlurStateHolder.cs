/*
 * Lists the reasons a privacy blur state can change and the blur states, including pending steps
 * between normal and blurred.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur
{
    /// <summary>
    /// Explicit values keep each reason's number fixed even if members are reordered; Unknown is 0,
    /// the default.
    /// </summary>
    public enum BlurStateChangedReason
    {
        Unknown = 0,
        DetectedPresence = 1,
        DetectedAbsence = 2,
        FaceRecognized = 3,
        FaceUnrecognized = 4,
        HidInput = 5,
        OnHalt = 6,
        OnRun = 7,
        SessionLocked = 8,
        SessionUnlocked = 9,
        SessionEnded = 10,
        SnoozeEnded = 11,
        DisplayRequiredFlagSet = 12,
        CollaborationMode = 13,
        UserLookedAwayOnPeeker = 14,
        UserLookedAwayButStillTracking = 15,
        AutoBlurOnPeeker = 16,
        UnBlurCanceled = 17,
    }

    /// <summary>
    /// Implicit values run 0 to 6 in order, so Normal is the default.
    /// </summary>
    public enum PrivacyBlurState
    {
        Normal,
        Locked,
        PendingBlur,
        Blurred,
        BlurredWithFaceId,
        PendingUnBlur,
        Snoozed
    }
}
