using System;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Core.Utils.Threading
{
    /// <summary>
    /// One worker thread that runs the queued actions in order.
    /// </summary>
    public interface IThreadDispatcher : IDisposable
    {
        bool IsBusy { get; }

        int TasksInQueue { get; }

        int ManagedThreadId { get; }

        Task Invoke(Action action);
    }
}
