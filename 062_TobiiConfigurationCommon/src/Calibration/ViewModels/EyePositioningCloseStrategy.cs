namespace Tobii.Configuration.Common.Calibration.ViewModels
{
    /// <summary>
    /// Decides how the eye-positioning window may be closed.
    /// </summary>
    public enum EyePositioningCloseStrategy
    {
        /// <summary>
        /// Implicating a close button must be provided to the user.
        /// </summary>
        ClosableByUser,

        /// <summary>
        /// Implicating the Eye Positioning window will be closed if user is in a valid eye
        /// position. Hence having a close button is optional.
        /// </summary>
        ClosedIfValidEyePosition,

        /// <summary>
        /// Implicating the user may always move forward from Eye Positioning.
        /// </summary>
        NotClosable
    }
}
