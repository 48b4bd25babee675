namespace Tobii.EyeX.Brokering.Communication.WebSockets
{
    /// <summary>
    /// The user-facing side of web connection security that the websocket connector is composed with; the
    /// connector reports refused and allowed connections through its own events.
    /// </summary>
    public interface ISecurityNotifier
    {
    }
}
