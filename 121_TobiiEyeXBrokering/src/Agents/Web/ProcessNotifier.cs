/*
 * Polls on a dedicated thread for processes with a given name. It raises ProcessStarted the first
 * time each process ID is seen and ProcessEnded when that process exits. Seen IDs live in a
 * concurrent dictionary shared by the polling thread and the Exited callbacks. Start must be
 * called to begin polling, and Stop sets a flag that the loop checks between polls.
 */
using Tobii.EyeX.Common.Extensions;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    public class ProcessNotifier
    {
        private readonly string _appName;

        public int PollingInterval
        {
            get; private set;
        }

        public event EventHandler<int> ProcessStarted;
        public event EventHandler<int> ProcessEnded;

        /// <summary>
        /// Used as a set of IDs already reported as started. An ID is removed on exit, so a later
        /// process that reuses it is reported again.
        /// </summary>
        readonly ConcurrentDictionary<int, bool> _observedProcesses = new ConcurrentDictionary<int, bool>();

        public ProcessNotifier(string appName, int pollingInterval = 1000)
        {
            // Intervals below 200 ms throw; the default is 1000 ms.
            if (pollingInterval < 200)
            {
                throw new ArgumentException("Polling interval is too small, pleace specify 200ms or larger.", "pollingInterval");
            }
            PollingInterval = pollingInterval;

            // GetProcessesByName takes a name without an extension, so "chrome.exe" becomes
            // "chrome". The check is case-sensitive, so a ".EXE" suffix is kept.
            _appName = appName.EndsWith(".exe") ? appName.Substring(0, appName.Length - 4) : appName;
        }

        private Thread _worker;

        private bool _quit = false;

        public void Start()
        {
            _worker = new Thread(() => WatchLoop());
            _worker.Start();
        }

        public void Stop()
        {
            // The loop sees the flag only after its current sleep, so stopping can take up to one
            // PollingInterval.
            _quit = true;
        }

        private int WatchLoop()
        {
            while (!_quit)
            {
                try
                {
                    var appProcesses = Process.GetProcessesByName(_appName);
                    if (appProcesses.Any())
                    {
                        for (var i = 0; i < appProcesses.Length; ++i)
                        {
                            var process = appProcesses[i];

                            // TryAdd fails for IDs already present, which keeps a running process
                            // from being reported again on every poll.
                            if (_observedProcesses.TryAdd(process.Id, true))
                            {
                                try
                                {
                                    // Exited is raised only once EnableRaisingEvents is set.
                                    process.EnableRaisingEvents = true;
                                    ProcessStarted?.Invoke(this, process.Id);
                                    process.Exited += ProcessNotifier_Exited;
                                }
                                catch (Exception ex)
                                {
                                    // If the block threw but the process has already exited, the
                                    // exit is reported by hand so its ID is removed and
                                    // ProcessEnded still fires.
                                    if (process.EnableRaisingEvents && process.HasExited)
                                    {
                                        this.LogInfo($"Process already existed, fire event manually. Exception message was {ex}");
                                        ProcessNotifier_Exited(process, EventArgs.Empty);
                                    }
                                    else
                                    {
                                        this.LogError(ex.Message, ex);
                                    }
                                }
                            }
                        }
                    }

                    if (!_quit)
                    {
                        Thread.Sleep(PollingInterval);
                    }
                }
                catch (Exception ex)
                {
                    // Any exception outside the per-process handler ends the loop and its thread,
                    // so later processes are no longer reported.
                    this.LogError(ex.Message, ex);
                    return 1;
                }
            }

            return 0;
        }

        private void ProcessNotifier_Exited(object sender, EventArgs e)
        {
            var process = (Process)sender;
            var processId = process.Id;
            process.Exited -= ProcessNotifier_Exited;
            _observedProcesses.Remove(process.Id);
            ProcessEnded?.Invoke(this, processId);
        }
    }
}
