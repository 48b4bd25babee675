namespace Tobii.EyeX.Client
{
    /// <summary>
    /// Represents a method which is called for all events related to interaction objects.
    /// </summary>
    /// <param name="event">New event</param>
    public delegate void InteractionEventHandler(InteractionEvent @event);
}
