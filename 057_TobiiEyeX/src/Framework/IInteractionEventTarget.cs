namespace Tobii.EyeX.Framework
{
    /// <summary>
    /// An interface for a combined snapshot/event handler.
    /// </summary>
    public interface IInteractionEventTarget
    {
        /// <summary>
        /// Handle the supplied event.
        /// </summary>
        /// <param name="event">Event to handle</param>
        void HandleEvent(IInteractionEvent @event);
    }
}
