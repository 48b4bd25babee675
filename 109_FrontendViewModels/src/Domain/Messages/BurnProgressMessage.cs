namespace Frontend.Domain.Messages
{
    /// <summary>
    /// Overall progress of the engine's run in percent; IsRollback while it rolls back.
    /// </summary>
    public class BurnProgressMessage
    {
        public BurnProgressMessage(int progress, bool isRollback)
        {
            Progress = progress;
            IsRollback = isRollback;
        }

        public int Progress { get; }

        public bool IsRollback { get; }
    }
}
