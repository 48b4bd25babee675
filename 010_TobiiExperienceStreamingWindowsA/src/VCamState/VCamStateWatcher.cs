/*
 * Watches three named global Windows events and reports through the async VCamStateChanged event
 * whether the virtual camera is running. Start launches a background loop that tries every 300 ms
 * to open the events derived from eventName. Once all three are open, the loop signals the init
 * event and blocks on the start event, the stop event and a private stop handle. Stop cancels the
 * loop, wakes it through that handle, waits for it to end and disposes every handle. After Stop,
 * Start can be called again.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Threading;
using Tobii.Experience.Streaming.Domain.Windows;
using Tobii.Tech.NETCommon.Threading;
using static Tobii.Experience.Logging.Abstractions.LogExtensions;

namespace Tobii.Experience.Streaming.WindowsAdapter.VCamState
{
    public sealed class VCamStateWatcher : IVCamStateWatcher
    {
        private enum VCamState
        {
            Running,
            Stopped,
            Cancelled
        }
        
        private readonly IEventWaitHandleWrapper _eventWaitHandleWrapper;
        private EventWaitHandle _startEvent;
        private EventWaitHandle _endEvent;
        /// <summary>
        /// Last reported state. It is null until the first report, so the first result is always
        /// raised. Stop does not clear it, so after a restart an unchanged state is not raised
        /// again.
        /// </summary>
        private bool? _vcamStarted;
        private Task _waitForCameraTask;
        private AutoResetEvent _vcamStopEvent;
        private CancellationTokenSource _cancellationTokenSource;
        private bool _started;
        private EventWaitHandle _initEvent;

        public event AsyncEventHandler<bool> VCamStateChanged;

        /// <summary>
        /// All three handles must be open; a partial open left by a failed attempt counts as not
        /// opened.
        /// </summary>
        private bool IsEventOpened => _startEvent != null && _endEvent  != null && _initEvent != null;

        private readonly TimeSpan _logInterval = TimeSpan.FromSeconds(10);
        private DateTime _lastLoggedAt;

        public VCamStateWatcher(IEventWaitHandleWrapper eventWaitHandleWrapper)
        {
            _eventWaitHandleWrapper = eventWaitHandleWrapper;
        }

        public bool Start(string eventName)
        {
            if (_started)
            {
                return true;
            }
            
            // Backdating by one interval lets the first failed attach be logged at once.
            _lastLoggedAt = DateTime.Now - _logInterval;
            
            _vcamStopEvent = new AutoResetEvent(false);
            _cancellationTokenSource = new CancellationTokenSource();
            // The loop runs on the thread pool with its own stop handle and token, both of which
            // Stop signals.
            _waitForCameraTask = Task.Run(async () => await WaitForVCameraEvents(eventName, _vcamStopEvent, _cancellationTokenSource.Token));
            _started = true;
            
            return true;
        }

        public void Stop()
        {
            // Cancelling ends a pending retry delay, and setting _vcamStopEvent wakes a WaitAny
            // already in progress.
            if (_cancellationTokenSource?.IsCancellationRequested != true)
            {
                _cancellationTokenSource?.Cancel();
            }

            if (_vcamStopEvent?.SafeWaitHandle.IsClosed != true)
            {
                _vcamStopEvent?.Set();
            }

            // Waiting here keeps the handles alive until the loop no longer uses them; only then
            // are they disposed below.
            _waitForCameraTask?.Wait();

            _startEvent?.Dispose();
            _endEvent?.Dispose(); 
            _initEvent?.Dispose();
            _waitForCameraTask?.Dispose();
            _vcamStopEvent?.Dispose();
            _cancellationTokenSource?.Dispose();

            _waitForCameraTask = null;
            _vcamStopEvent = null;
            _startEvent = null;
            _endEvent = null;
            _initEvent = null;
            _cancellationTokenSource = null;
            _started = false;
        }

        private bool OpenEvent(string eventName)
        {
            if (IsEventOpened)
            {
                return true;
            }

            // A failed attempt can leave some handles open, so they are disposed before the next
            // attempt overwrites them.
            _startEvent?.Dispose();
            _endEvent?.Dispose();
            _initEvent?.Dispose();
            var success = OpenEvent(eventName, out _startEvent, out _endEvent, out _initEvent);

            // While retries run every 300 ms, failures are logged at most once per 10 s interval.
            if (!success && DateTime.Now - _lastLoggedAt > _logInterval)
            {
                _lastLoggedAt = DateTime.Now;
                this.LogError("Failed to attach to events");
            }
            
            return success;
        }
        
        /// <summary>
        /// Opens the Start, Stop and Init events in that order and returns at the first one that
        /// cannot be opened. Out values opened before that point stay set. The init event is
        /// signalled only on full success.
        /// </summary>
        public bool OpenEvent(string eventName, out EventWaitHandle startEvent, out EventWaitHandle stopEvent, out EventWaitHandle initEvent)
        {
            stopEvent = null;
            initEvent = null;
            
            if (!_eventWaitHandleWrapper.TryOpenExisting(@"Global\" + eventName + "_StartEvent", out startEvent))
            {
                return false;
            }
            
            if (!_eventWaitHandleWrapper.TryOpenExisting(@"Global\" + eventName + "_StopEvent", out stopEvent))
            {
                return false;
            }
            
            if (!_eventWaitHandleWrapper.TryOpenExisting(@"Global\" + eventName + "_InitEvent", out initEvent))
            {
                return false;
            }

            initEvent.Set();

            return true;
        }

        private VCamState WaitFor(WaitHandle controlEvent)
        {
            // WaitAny returns the lowest index among the signalled handles, so a pending start
            // wins over a pending stop.
            switch (WaitHandle.WaitAny(new WaitHandle[] { _startEvent, _endEvent, controlEvent }))
            {
                case 0:
                    return VCamState.Running;
                case 1:
                    return VCamState.Stopped;
                // Index 2 is the private stop handle set by Stop; the named handles are released
                // here because the loop ends next.
                default:
                    _startEvent?.Dispose();
                    _endEvent?.Dispose();
                    _initEvent?.Dispose();
                    _startEvent = null;
                    _endEvent = null;
                    _initEvent = null;
                    return VCamState.Cancelled;
            }
        }

        private async Task WaitForVCameraEvents(string eventName, AutoResetEvent stopEvent, CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                cancellationToken.ThrowIfCancellationRequested();
                
                if (!OpenEvent(eventName))
                {
                    try
                    {
                        // If cancellation happens during this retry delay, the loop ends.
                        await Task.Delay(300, cancellationToken);
                    }
                    catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                }
                else
                {
                    var result = WaitFor(stopEvent);
                    if (result == VCamState.Cancelled)
                    {
                        return;
                    }

                    var vvamStarted = result == VCamState.Running;

                    // Compares bool with bool?; this differs from null the first time, so the
                    // first state is always raised.
                    if (vvamStarted != _vcamStarted)
                    {
                        _vcamStarted = vvamStarted;
                        if (VCamStateChanged != null)
                        {
                            // The invocation is awaited, so the next WaitAny starts only after it
                            // completes.
                            await VCamStateChanged.InvokeAsync(this, vvamStarted);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to Stop, whose null checks allow a call on an already stopped watcher.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
