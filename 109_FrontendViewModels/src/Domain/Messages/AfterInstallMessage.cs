namespace Frontend.Domain.Messages
{
    /// <summary>
    /// Sent by the host when its after-install work is done.
    /// </summary>
    public class AfterInstallMessage
    {
    }
}
