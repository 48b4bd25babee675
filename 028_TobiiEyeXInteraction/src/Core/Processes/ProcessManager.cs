using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Interaction.Core.Processes
{
    /// <summary>
    /// Looks up running processes by id or name. A process is read once and kept until it exits
    /// or Clear is called.
    /// </summary>
    public class ProcessManager : IProcessManager
    {
        private readonly ProcessInfoFactory _processInfoFactory;
        private readonly Dictionary<int, IProcess> _processes = new Dictionary<int, IProcess>();
        private readonly object _lock = new object();

        public ProcessManager(ProcessInfoFactory processInfoFactory)
        {
            _processInfoFactory = processInfoFactory;
        }

        public bool TryGetProcess(string processId, out IProcess process)
        {
            process = null;
            return int.TryParse(processId, out var id) && TryGetProcess(id, out process);
        }

        public bool TryGetProcess(int processId, out IProcess process)
        {
            lock (_lock)
            {
                if (_processes.TryGetValue(processId, out process))
                {
                    return true;
                }
            }

            try
            {
                process = CreateProcess(Process.GetProcessById(processId));
            }
            catch (ArgumentException)
            {
                // No such process (any more).
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }

            lock (_lock)
            {
                _processes[processId] = process;
            }

            return true;
        }

        public bool TryGetProcessByName(string processName, out IProcess[] instances)
        {
            instances = Process.GetProcessesByName(processName)
                .Select(p => TryGetProcess(p.Id, out var process) ? process : null)
                .Where(p => p != null)
                .ToArray();
            return instances.Length > 0;
        }

        public void Clear()
        {
            lock (_lock)
            {
                _processes.Clear();
            }
        }

        private IProcess CreateProcess(Process process)
        {
            var managedProcess = new ManagedProcess(process, _processInfoFactory.CreateProcessInfo(process));
            managedProcess.Exited += (sender, args) =>
            {
                lock (_lock)
                {
                    _processes.Remove(managedProcess.Id);
                }
            };
            return managedProcess;
        }

        /// <summary>
        /// A running process with what was read of it when it was found.
        /// </summary>
        private sealed class ManagedProcess : IProcess
        {
            private readonly Process _process;
            private readonly ProcessInfo _info;

            public ManagedProcess(Process process, ProcessInfo info)
            {
                _process = process;
                _info = info;
                FileVersion = ToVersion(info.FileVersion);
                ProductVersion = ToVersion(info.ProductVersion);
            }

            public event EventHandler Exited
            {
                add { _process.Exited += value; }
                remove { _process.Exited -= value; }
            }

            public bool EnableRaisingEvents
            {
                get { return _process.EnableRaisingEvents; }
                set { _process.EnableRaisingEvents = value; }
            }

            public int Id => _info.Id;

            public string Name => _info.Name;

            public string CurrentDirectory => _info.CurrentDirectory;

            public string StartArguments => _info.StartArguments;

            public ProcessVersionToken FileVersion { get; }

            public ProcessVersionToken ProductVersion { get; }

            public bool HasVersionInfo => _info.HasVersionInfo();

            private static ProcessVersionToken ToVersion(int[] version) =>
                version == null ? ProcessVersionToken.Zero : new ProcessVersionToken(version[0], version[1], version[2], version[3]);
        }
    }
}
