/*
 * Reasons recorded for a blur state change: presence and face recognition results, HID input,
 * feature run and halt, session events, snooze end, the display-required flag, collaboration mode
 * and peeker cases.
 */
namespace Tobii.EyeX.Interaction.Modules.Presence.PrivacyBlur
{
	public enum BlurStateChangedReason
	{
		Unknown,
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

		/// <summary>
		/// Faceid recognized on prepending unblur screen
		/// </summary>
		UnBlurCanceled
	}
}
