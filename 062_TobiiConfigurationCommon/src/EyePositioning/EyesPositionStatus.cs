namespace Tobii.Configuration.Common.EyePositioning
{
    /// <summary>
    /// Guidance shown to the user. Only Valid means the eyes are positioned correctly.
    /// </summary>
    public enum EyesPositionStatus
    {
        CannotTrackEyes,
        MoveCloser,
        LeanBack,
        MoveRight,
        MoveLeft,
        MoveDown,
        MoveUp,
        Valid
    }
}
