namespace Tobii.Experience.Streaming.Domain.Streams.Windows.HidInput
{
    /// <summary>
    /// Whether keyboard or mouse input shows the user at the computer.
    /// </summary>
    public enum HidStatus
    {
        Unknown,
        Present,
        Away
    }
}
