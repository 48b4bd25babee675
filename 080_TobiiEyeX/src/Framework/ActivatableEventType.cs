namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Used in the <see cref="ActivatableEvent.EventType"/> property.
    /// Tells how to interpret the event data.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum ActivatableEventType
    {
        /// <summary>
        /// The event fires when the tracked item has been activated.
        /// </summary>
        Activated = 1,

        /// <summary>
        /// The event fires when the tentative or real activation focus has changed for the active activatable.
        /// A tentative activation focus is an item matching the activation region that has sufficient
        /// gaze confidence to be highlighted. A real activation focus is a tentative activation focus
        /// where the user has gazed sufficiently long to confirm the activation.
        /// </summary>
        ActivationFocusChanged = 2
    }
}
