namespace Tobii.EyeX.Model
{
    /// <summary>
    /// Prototype of the event receiver function.
    /// </summary>
    /// <returns>void</returns>
    public delegate void InteractionEventHandler(InteractionEvent @event);
}
