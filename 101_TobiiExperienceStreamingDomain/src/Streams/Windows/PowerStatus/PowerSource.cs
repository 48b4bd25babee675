namespace Tobii.Experience.Streaming.Domain.Streams.Windows.PowerStatus
{
    /// <summary>
    /// Where the computer's power comes from: battery (Offline) or mains (Online).
    /// </summary>
    public enum PowerSource
    {
        Offline = 0,
        Online = 1,
        Unknown = 255
    }
}
