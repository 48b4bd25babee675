/*
 * Wraps a ProcessNotifier for one executable name and starts its polling on construction. It
 * re-raises the notifier's start and end notifications as Started and Terminated, with the integer
 * process ID turned into a string.
 */
using System;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public class ProcessHelper
    {
        private readonly ProcessNotifier _processNotifier;

        public EventHandler<ProcessEventArgs> Started;
        public EventHandler<ProcessEventArgs> Terminated;

        public ProcessHelper(string appName)
        {
            _processNotifier = new ProcessNotifier(appName);
            _processNotifier.ProcessStarted += (s, e) => Started.Raise(this, new ProcessEventArgs { ProcessId = e.ToString() });
            _processNotifier.ProcessEnded += (s, e) => Terminated.Raise(this, new ProcessEventArgs { ProcessId = e.ToString() });
            _processNotifier.Start();
        }

        public void Dispose()
        {
            // Only asks the notifier to stop; its worker thread ends after the current poll.
            _processNotifier.Stop();
        }

        public class ProcessEventArgs
        {
            public string ProcessId
            {
                get; set;
            }
        }
    }
}
