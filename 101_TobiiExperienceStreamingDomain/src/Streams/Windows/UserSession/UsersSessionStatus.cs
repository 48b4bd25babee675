namespace Tobii.Experience.Streaming.Domain.Streams.Windows.UserSession
{
    /// <summary>
    /// Whether the user's session is the active one (unlocked, on the console).
    /// </summary>
    public enum UsersSessionStatus
    {
        Active,
        Inactive
    }
}
