namespace Tobii.Tech.NETCommon.Input.Keyboard
{
    /// <summary>
    /// Reads whether a key is held right now; the hooks use it for the modifiers of an event.
    /// </summary>
    public interface IKeyboardStateReader
    {
        bool IsKeyDown(VirtualKey key);
    }
}
