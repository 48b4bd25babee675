using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions.Statistics;
using Tobii.Service.EulaUtil;
using Tobii.Tech.NETCommon.Logging;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.Service
{
    /// <summary>
    /// Manages the lifetimes of the main software and all its processes
    /// </summary>
    internal sealed class SoftwareHandler : IDisposable
	{
        /// <summary>
        /// The exit watcher.
        /// </summary>
        private readonly IExitWatcher _exitWatcher;

        /// <summary>
        /// The session user's EULA acceptance, and whether to wait for it.
        /// </summary>
        private readonly IEulaHelper _eulaHelper;
        private readonly IEnvironment _environment;

        /// <summary>
        /// Process handlers (or service handlers) for the 
        /// main software.
        /// </summary>
        private readonly List<IModuleHandler> _processHandlers;

        /// <summary>
        /// Statistics recorder.
        /// </summary>
        private readonly IRecordStatistics _statisticsRecorder;

        /// <summary>
        /// Backoff time for delayed start ( of the entire software)
        /// </summary>
        private readonly TimeSpan _delayedStart = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Trips delayed start after enough time has passed.
        /// </summary>
        private readonly ThrottledInvoker _delayedStartInvoker;

        /// <summary>
        /// Lock object making the class thread safe 
        /// </summary>
        private readonly object _lock;

        /// <summary>
        /// Determines if the software is running or not.
        /// </summary>
	    private volatile bool _running;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="exitWatcher">The exit watcher.</param>
        /// <param name="eulaHelper">The session user's EULA acceptance.</param>
        /// <param name="environment">Start-up flags (WaitForEULA, KillOnDisable).</param>
        /// <param name="processHandlers">Process handlers to manage</param>
        /// <param name="statisticsRecorder">Records statistics</param>
        /// <param name="timerFactory">Timer factory.</param>
        public SoftwareHandler(IExitWatcher exitWatcher, IEulaHelper eulaHelper, IEnvironment environment, List<IModuleHandler> processHandlers, IRecordStatistics statisticsRecorder, ITimerFactory timerFactory)
        {
            _lock = new object();
            _delayedStartInvoker = new ThrottledInvoker(timerFactory);
            _exitWatcher = exitWatcher;
            _eulaHelper = eulaHelper;
            _environment = environment;
		    _processHandlers = processHandlers;
		    _statisticsRecorder = statisticsRecorder;
		}

        /// <summary>
        /// Handles start of the software. If the exit guard is removed we still need
        /// to wait a little for processes to recover from the shutdown. Delaying the
        /// start will work unless the system stays awake for a very long time.
        /// If the system stays awake for longer than the configured delay the processes
        /// will all have timed out and the life timer should revive us.
        /// Note - log messages are expected to pass through the log system in the order they
        /// happen in code. Delayed start does not do this exactly but we accept that.
        /// </summary>
        public void Start()
        {
            _exitWatcher.Start();
            if (ShouldDelayStart())
            {
                this.LogInfo("Delayed start");
                // InternalStart runs on the invoker's timer after ten seconds, not on this thread.
                // Stop and Dispose reset the invoker so a pending start cannot fire after
                // stopping.
                _delayedStartInvoker.Trigger(InternalStart, _delayedStart);
                return;
            }
            InternalStart();
        }

        /// <summary>
        /// Does the real start.
        /// </summary>
        private void InternalStart()
        {
            // Start/stop lock so that calls are not running concurrently while
            // trying to start or stop all.
            lock (_lock)
            {
                this.LogInfo("Started");

                _running = true;

                // Subscribing inside the lock pairs with the unsubscribe in Stop. A second
                // InternalStart without a Stop would subscribe OnChanged twice.
                _exitWatcher.ExitChanged += OnChanged;
                _exitWatcher.EnabledChanged += OnChanged;
                _eulaHelper.EulaAccepted += OnChanged;
                // Passing false records no statistics for the initial check; only later guard
                // changes through OnChanged are counted.
                CheckSoftware(false);
		    }
        }

        /// <summary>
        /// Stop the software and it's processes/services
        /// </summary>
		public void Stop(StopReason reason)
		{
	        // Start/stop lock so that calls are not running concurrently while
	        // trying to start or stop all.
	        lock (_lock)
			{
                this.LogInfo("Stopped");

                _delayedStartInvoker.Reset();

                _exitWatcher.ExitChanged -= OnChanged;
                _exitWatcher.EnabledChanged -= OnChanged;
                _eulaHelper.EulaAccepted -= OnChanged;
                _exitWatcher.Stop();
		        // Cleared under the same lock OnChanged takes, so a change event already queued
		        // before unsubscribing sees false and does nothing.
		        _running = false;
                // Each handler decides by the reason what it stops.
                StopSoftware(reason);
		    }
		}

        /// <summary>
        /// Resume/suspend
        /// </summary>
		public void ResumeSuspend()
		{
			lock (_lock)
			{
				// Don't do this if we're shutting down
			    if (_exitWatcher.Exit)
			    {
                    return; 
                }

				this.LogInfo("Resume suspend");

				foreach (var process in _processHandlers)
					process.ResumeSuspend();
			}
		}

	    /// <summary>
	    /// If not all processes has been started and we're begin brought out of 
	    /// hibernation we shall delay the start to cope with
	    /// things like wifi remaining asleep.
	    /// </summary>
	    /// <returns>true if exit guard has been removed and
	    /// not all enabled processes are running.
	    /// </returns>
	    /// <remarks>
	    /// This solution is limiting. If some processes are not started yet the delay
	    /// shall happen. We do not know if the problem is external or internal to our software. 
	    /// </remarks>
	    private bool ShouldDelayStart()
	    {
	        var processNotStarted = _processHandlers
	            .OfType<IServiceModuleHandler>()
	            .Any(service => service.Running == false);

            // Delay only while the exit guard is removed and at least one service handler reports not
            // running. Handlers that are not service handlers never cause a delay.
            if (!_exitWatcher.Exit && processNotStarted)
	        {
	            return true;
	        }

	        return false;
	    }

        /// <summary>
        /// Callback method for exit watcher.
        /// </summary>
        /// <param name="sender">not used</param>
        /// <param name="e">not used</param>
	    private void OnChanged(object sender, EventArgs e)
		{
            lock (_lock)
            {
                // Events can still arrive between unsubscribing and returning from Stop; this
                // check ignores them once stopped.
                if (_running)
                {
                    this.LogInfo($"Exit guard has changed, value: {_exitWatcher.Exit}");
                    CheckSoftware(true);
                }
            }
		}

        /// <summary>
        /// Check the software status, logs statistics if enabled and
        /// starts/stops the software accordingly.
        /// </summary>
        /// <param name="logStatistics">Logs statistics if true. 
        /// Only used when false is going to true.
        /// </param>
	    private void CheckSoftware(bool logStatistics)
	    {
	        // Nothing starts before the session's user has accepted the EULA (when the service
	        // is told to wait for it).
	        if (_environment.GetWaitForEulaConfiguration() && !_eulaHelper.HasEulaBeenAcceptedBefore())
	        {
	            StopSoftware(StopReason.BeforeEulaAccepted);
	            return;
	        }

	        // While the exit guard is set every handler is stopped. Otherwise every handler is
	        // started again.
	        if (_exitWatcher.Exit)
	        {
                // Some logging
	            if (logStatistics)
	            {
	                _statisticsRecorder.Record("system.software.shutdown");
	            }

                // Blocks inside the lock until every stop task completes, so Start, Stop and
                // further events wait for the shutdown to finish.
                StopSoftware(StopReason.ExitFlag);
	            return;
	        }

	        if (!_exitWatcher.Enabled && _environment.GetKillOnDisableConfiguration())
	        {
	            StopSoftware(StopReason.SystemDisabled);
	            return;
	        }

            // Some logging
	        if (logStatistics)
	        {
	            _statisticsRecorder.Record("system.software.start");
	        }

            StartSoftware(_exitWatcher.Enabled ? StartCondition.Enabled : StartCondition.Disabled);
	    }

        /// <summary>
        /// Start software
        /// </summary>
	    private void StartSoftware(StartCondition startCondition)
	    {
	        this.LogInfo("Start software");

	        foreach (var handler in _processHandlers)
	        {
	            handler.Start(StartReason.SystemStart, startCondition);
	        }
	    }

        /// <summary>
        /// Stop software
        /// </summary>
        /// <param name="reason">Why the handlers stop; each handler stops what that
        /// reason calls for.</param>
	    private void StopSoftware(StopReason reason)
	    {
	        this.LogInfo("Stop software");

            var toStop = new List<System.Threading.Tasks.Task>();

            foreach (var handler in _processHandlers)
	        {
	            toStop.Add(handler.StopAsync(reason));
            }

	        // Waits for all stops together rather than one after another. With no handlers the
	        // array is empty and this returns at once. An exception from any stop task surfaces
	        // here wrapped in an AggregateException.
	        Task.WaitAll(toStop.ToArray());
	    }

	    /// <summary>
	    /// Handle dispose, for the throttled invoker
	    /// </summary>
	    public void Dispose()
	    {
	        // Cancels any pending delayed start before releasing the invoker, so InternalStart
	        // does not run on a disposed instance.
	        _delayedStartInvoker.Reset();
	        _delayedStartInvoker.Dispose();
	    }
	}
}
