namespace Frontend.VisualFlow
{
    /// <summary>
    /// The window conductor that shows the pages of the flow.
    /// </summary>
    public interface IShell
    {
    }
}
