/*
 * Wraps a Process for the host's stop sequence. A null process counts as not running, and waiting
 * on or killing an exited process does nothing.
 */
using System;
using System.Diagnostics;

namespace Tobii.AvatarCommunication.Host
{
    internal class ProcessInfo : IProcessInfo
    {
        private Process _process;

        public ProcessInfo(Process process)
        {
            _process = process;
        }

        public bool IsRunning => _process != null && !_process.HasExited;

        public void WaitForExit(TimeSpan timeout)
        {
            if (!IsRunning)
            {
                return;
            }

            // A 2 s timeout becomes 2000 ms; the result of the wait is ignored.
            _process.WaitForExit((int) timeout.TotalMilliseconds);
        }

        public void ForceExit()
        {
            if (!IsRunning)
            {
                return;
            }

            _process.Kill();
        }
    }
}
