namespace Tobii.EyeX.Interaction.PtpDriverClient.DriverContract
{
    /// <summary>
    /// Represents the different types of gestures that can be performed on the touch pad.
    /// </summary>
    /// <remarks>
    /// It's very important that ALL gestures are interpreted correctly.
    /// An unknown gesture is typically treated as the start of a new gesture, which existing state can't handle.
    /// </remarks>
    public enum GestureType
    {
        /// <summary>
        /// An unknown gesture type.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Indicates that the number of fingers on the touchpad has reduced from N to 0.
        /// </summary>
        AllFingerEnd,

        /// <summary>
        /// Indicates that 1 finger has been placed on the touchpad.
        /// </summary>
        OneFingerStart,

        /// <summary>
        /// Indicates that 1 finger has been kept on the touchpad.
        /// </summary>
        OneFingerStill,

        /// <summary>
        /// Indicates that the 1 finger has been moved.
        /// </summary>
        OneFingerMove,

        /// <summary>
        /// Indicates that 1 finger has been added to the 1 finger on the touchpad.
        /// </summary>
        TwoFingerStart,

        /// <summary>
        /// Indicates that 2 fingers have been kept on the touchpad.
        /// </summary>
        TwoFingerStill,

        /// <summary>
        /// Indicates that the 2 fingers on the touchpad have been moved.
        /// </summary>
        TwoFingerMove,

        /// <summary>
        /// Indicates that the number of fingers on the touchpad has reduced from 2 to 0 or 1.
        /// </summary>
        TwoFingerEnd,

        /// <summary>
        /// Indicates that 1 finger has been added to the 2 fingers on the touchpad.
        /// </summary>
        ThreeFingerStart,

        /// <summary>
        /// Indicates that 3 fingers have been kept on the touchpad.
        /// </summary>
        ThreeFingerStill,
        
        /// <summary>
        /// Indicates that the 3 fingers on the touchpad have been moved horizontally.
        /// </summary>
        ThreeFingerMoveHorizontal,

        /// <summary>
        /// Indicates that the 3 fingers on the touchpad have been moved vertically.
        /// </summary>
        ThreeFingerMoveVertical,

        /// <summary>
        /// Indicates that the number of fingers on the touchpad has reduced from 3 to anything between
        /// 2 and 0 (in that order, the events are dispatched in order, but are not necessarily received in order, hence I say between rather than 2 and 0.
        /// </summary>
        ThreeFingerEnd
    }
}
