namespace Tobii.Experience.Streaming.Domain.Windows
{
    /// <summary>
    /// Locks the user's session.
    /// </summary>
    public interface ILockWindows
    {
        void LockWindows();
    }
}
