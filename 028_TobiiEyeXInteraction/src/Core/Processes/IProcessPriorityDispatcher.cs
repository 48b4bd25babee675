/*
 * Requesters ask for or withdraw a ProcessPriorityClass, each request keyed by its requester
 * object.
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
