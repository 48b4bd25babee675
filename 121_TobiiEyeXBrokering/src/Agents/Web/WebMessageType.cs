namespace Tobii.EyeX.Brokering.Agents.Web
{
    /// <summary>
    /// Messages a master web agent sends its browser bridge. They follow MessageType.Custom (10000003), so the two
    /// never overlap.
    /// </summary>
    public enum WebMessageType
    {
        SlaveConnected = 10000004,
        SlaveDisconnected
    }
}
