/*
 * Collects process priority requests keyed by requester object; each requester withdraws its own
 * request with DismissRequest.
 */
using System.Diagnostics;

namespace Tobii.EyeX.Interaction.Core.Processes
{
    public interface IProcessPriorityDispatcher
    {
        void RequestPriority(object requester, ProcessPriorityClass priorityClass);
        void DismissRequest(object requester);
    }
}
