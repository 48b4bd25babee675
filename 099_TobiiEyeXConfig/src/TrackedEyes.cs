namespace Tobii.EyeX.Config
{
    public enum TrackedEyes
    {
        /// <summary>
        /// TrackBothEyes is the default value, so an unset value looks like "both".
        /// </summary>
        TrackBothEyes,
        TrackOnlyLeftEye,
        TrackOnlyRightEye
    }
}
