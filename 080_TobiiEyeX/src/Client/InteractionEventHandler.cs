/*
 * Callback invoked with one InteractionEvent; the parameter is escaped because event is a keyword.
 */
namespace Tobii.EyeX.Client
{
    public delegate void InteractionEventHandler(InteractionEvent @event);
}
