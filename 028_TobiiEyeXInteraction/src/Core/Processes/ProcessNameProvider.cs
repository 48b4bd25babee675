using System.Collections.Generic;
using System.Diagnostics;

namespace Tobii.EyeX.Interaction.Core.Processes
{
    /// <summary>
    /// Names of running processes by id, from a snapshot of the process list that is taken again
    /// on request.
    /// </summary>
    public class ProcessNameProvider : IProcessNameProvider
    {
        private readonly object _lock = new object();
        private Dictionary<int, string> _names = new Dictionary<int, string>();

        public string RefreshAndGetProcessNameById(int processId)
        {
            var name = GetProcessNameById(processId);
            if (name != null)
            {
                return name;
            }

            RefreshProcessList();
            return GetProcessNameById(processId);
        }

        /// <summary>
        /// Null for an id that was not running at the last refresh.
        /// </summary>
        public string GetProcessNameById(int processId)
        {
            lock (_lock)
            {
                return _names.TryGetValue(processId, out var name) ? name : null;
            }
        }

        public void RefreshProcessList()
        {
            var names = new Dictionary<int, string>();
            foreach (var process in Process.GetProcesses())
            {
                using (process)
                {
                    names[process.Id] = process.ProcessName;
                }
            }

            lock (_lock)
            {
                _names = names;
            }
        }
    }
}
