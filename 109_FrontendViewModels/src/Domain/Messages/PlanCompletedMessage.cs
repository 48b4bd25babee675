namespace Frontend.Domain.Messages
{
    /// <summary>
    /// Sent by the host when the engine has planned the run.
    /// </summary>
    public class PlanCompletedMessage
    {
    }
}
