namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// Describes the event type of the pannable data event.
    /// </summary>
    [System.CLSCompliant(true)]
    public enum PannableEventType
    {
        /// <summary>
        /// The event indicates ongoing panning.
        /// </summary>
        Pan = 1,

        /// <summary>
        /// The event indicates a step has started.
        /// </summary>
        Step = 2,

        /// <summary>
        /// The event indicates that the state of hands free panning has changed.
        /// </summary>
        HandsFree = 3
    }
}
