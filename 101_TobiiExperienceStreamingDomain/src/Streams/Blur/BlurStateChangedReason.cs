/*
 * Why the blur state changed, from presence, HID input, run or halt, session events, display flag
 * or stream loss.
 */
namespace Tobii.Experience.Streaming.Domain.Streams.Blur
{
    public enum BlurStateChangedReason
    {
        Unknown, 
        DetectedPresence, 
        DetectedAbsence, 
        HidInput,
        OnHalt, 
        OnRun, 
        SessionLocked, 
        SessionUnlocked, 
        SessionEnded,
        DisplayRequiredFlagSet, 
        StreamUnavailable
    }
}
