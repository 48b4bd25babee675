namespace Frontend.Domain.Messages
{
    /// <summary>
    /// Tells the shell whether work is running, which blocks closing the window.
    /// </summary>
    public class WorkingStatusMessage
    {
        public WorkingStatusMessage(bool isWorking)
        {
            IsWorking = isWorking;
        }

        public bool IsWorking { get; }
    }
}
