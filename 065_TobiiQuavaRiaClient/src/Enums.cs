namespace Tobii.QuavaRia.Client
{
    // The client's own enums. The service contracts have enums of their own for the same things, sometimes
    // with other member names; EnumHelper maps between them by number, so the numbers must stay in step.

    public enum InteractionMode
    {
        EyeControl,
        MouseEmulation,
        Paused
    }

    public enum ActivationMethod
    {
        Gaze,
        Switch,
        Blink
    }

    public enum Eye
    {
        Both,
        Right,
        Left,
        OneEyed,
        None
    }

    public enum TrackedEye
    {
        Both,
        Right,
        Left
    }

    public enum EyeValidity
    {
        Validity0,
        Validity1,
        Validity2,
        Validity3,
        Validity4
    }

    public enum UserProfileChangeType
    {
        Added,
        Removed,
        Modified
    }

    public enum FirmwareUpgradeResult
    {
        UpgradeComplete,
        Error,
        FileError
    }

    public enum CalibrationOperationOutcome
    {
        Successful,
        Canceled,
        FailedDueToInsufficientData,
        FailedDueToInvalidStimulus,
        FailedBecauseCannotRemovePoint,
        Failed
    }

    public enum CalibrationStimulusType
    {
        Point,
        Image,
        Video
    }

    public enum CalibrationStimulusSize
    {
        Large,
        Medium,
        Small
    }

    public enum CalibrationStimulusSpeed
    {
        Fastest,
        Fast,
        Medium,
        Slow,
        Slowest
    }

    public enum CalibrationPattern
    {
        Default,
        OnePoint,
        TwoPoints,
        FivePoints,
        NinePoints
    }

    public enum CalibrationSoundFeedback
    {
        None,
        Beep
    }

    public enum DwellFeedbackType
    {
        ShrinkingDot,
        Clock,
        Invisible
    }

    public enum StaticFeedbackType
    {
        PulsatingDot,
        Invisible
    }

    /// <summary>
    /// The FeedbackSettings properties, by name, for change notification.
    /// </summary>
    public enum FeedbackProperty
    {
        DwellFeedbackType,
        StaticFeedbackType,
        FeedbackSize,
        FeedbackOpacity,
        FeedbackColor,
        ShowActivationBox
    }

    public enum GazeSelectionActivationMethod
    {
        Fixation,
        Switch
    }

    public enum GazeSelectionTaskbarDockSide
    {
        Right,
        Left
    }

    public enum GazeSelectionKeyboardSize
    {
        Small = 24,
        Large = 33
    }

    public enum GazeSelectionKeyboardDockSide
    {
        NotVisible,
        Top,
        Bottom
    }
}
