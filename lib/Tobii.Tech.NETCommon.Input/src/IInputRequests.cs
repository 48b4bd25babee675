namespace Tobii.Tech.NETCommon.Input
{
    /// <summary>
    /// Reads whether a key or mouse button is down right now.
    /// </summary>
    public interface IInputRequests
    {
        bool IsKeyDown(VirtualKey key);

        bool IsMouseButtonDown(MouseButton button);
    }
}
