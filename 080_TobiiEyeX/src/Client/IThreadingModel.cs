namespace Tobii.EyeX.Client
{
    /// <summary>
    /// A threading model that can be plugged into EyeX.
    /// </summary>
    public interface IThreadingModel
    {
        /// <summary>
        /// Threads are named by int ids. CreateThread returns one, and the other members take it
        /// back.
        /// </summary>
        int CreateThread(ThreadWorker worker);
        int GetCurrentThreadId();
        bool JoinThread(int threadId);
        bool DeleteThread(int threadId);
    }
}
