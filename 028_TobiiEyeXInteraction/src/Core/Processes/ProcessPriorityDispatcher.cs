using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Tobii.EyeX.Interaction.Core.Processes
{
    /// <summary>
    /// Runs this process at the highest priority any requester asks for, and at normal priority
    /// once every request is dismissed.
    /// </summary>
    public class ProcessPriorityDispatcher : IProcessPriorityDispatcher
    {
        private readonly Dictionary<object, ProcessPriorityClass> _requests = new Dictionary<object, ProcessPriorityClass>();

        public void RequestPriority(object requester, ProcessPriorityClass priorityClass)
        {
            lock (_requests)
            {
                _requests[requester] = priorityClass;
                Apply();
            }
        }

        public void DismissRequest(object requester)
        {
            lock (_requests)
            {
                _requests.Remove(requester);
                Apply();
            }
        }

        private void Apply()
        {
            var priority = _requests.Count == 0 ? ProcessPriorityClass.Normal : _requests.Values.OrderByDescending(Rank).First();
            using (var process = Process.GetCurrentProcess())
            {
                if (process.PriorityClass != priority)
                {
                    process.PriorityClass = priority;
                }
            }
        }

        private static int Rank(ProcessPriorityClass priorityClass)
        {
            switch (priorityClass)
            {
                case ProcessPriorityClass.Idle: return 0;
                case ProcessPriorityClass.BelowNormal: return 1;
                case ProcessPriorityClass.Normal: return 2;
                case ProcessPriorityClass.AboveNormal: return 3;
                case ProcessPriorityClass.High: return 4;
                default: return 5;
            }
        }
    }
}
