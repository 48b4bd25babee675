namespace Tobii.QuavaRia.Common.Settings
{
    /// <summary>
    /// This enum lets you choose how clients should start their activating actions.
    /// </summary>
    public enum ActivationMethod
    {
        /// <summary>
        /// Activation is started as the mouse pointer dwells on an object.
        /// </summary>
        Dwell,

        /// <summary>
        /// Activation is started as the user activates a switch in one way or another, like a mouse click, a button
        /// press on the keyboard or as the user moves the head rapidly in the Tobii Performance Eye Tracking devices.
        /// </summary>
        Switch,

        /// <summary>
        /// Activation is started as the user blinks <B>with both eyes</B>.
        /// </summary>
        Blink
    }
}
