namespace Tobii.EyeX.Config
{
    public enum TrackedEyes
    {
        /// <summary>
        /// TrackBothEyes is the default value, so an unset value looks like "both".
        /// </summary>
        TrackBothEyes,
        TrackOnlyLeftEye,
        TrackOnlyRightEye,

        // Other names the engine's code uses for the values above (Nearest: both eyes tracked, the
        // nearer valid one reported when only one is seen).
        LeftAndRight = TrackBothEyes,
        Both = TrackBothEyes,
        Nearest = TrackBothEyes,
        Left = TrackOnlyLeftEye,
        Right = TrackOnlyRightEye
    }
}
