using System.Threading.Tasks;

namespace Tobii.Service
{
    /// <summary>
    /// Process handler interface.
    /// </summary>
    public interface IProcessHandler
    {
        /// <summary>
        /// True if process shall exit when we stop
        /// our service
        /// </summary>
        bool ExitOnStop { get; }

        /// <summary>
        /// Start/Activate a process
        /// </summary>
        void Start();

        /// <summary>
        /// Parallel task that exits when process has stopped.
        /// </summary>
        Task StopAsync();

        /// <summary>
        /// Resume/Suspend
        /// </summary>
        void ResumeSuspend();
    }
}
