/*
 * Delivers stream items to subscribers on a dedicated background task and keeps only the newest
 * item, so a slow consumer gets the latest value instead of a backlog. Producers call Add, which
 * overwrites the pending item and signals an auto-reset event. The worker loop wakes, takes the
 * pending item under the lock and raises it through OnData. The base class calls Init when the
 * first subscriber attaches and Reset when the last one leaves, which starts and stops the worker.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Threading;
// ReSharper disable InconsistentNaming

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal class LatestItemDataHandler<TData> : StreamDataHandlerBase<TData>, IDisposable
        where TData : class
    {
        /// <summary>
        /// Flag of the current worker; each Init replaces it with a new instance so that a stopped
        /// loop cannot be revived.
        /// </summary>
        private AtomicBool _isRunning = new AtomicBool(false);
        private object _syncRoot = new object();
        /// <summary>
        /// Auto-reset, so several Add calls made before the worker wakes collapse into a single
        /// wake-up.
        /// </summary>
        private EventWaitHandle _dataAvailableEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        private Task _dataProcessingTask;
        private TData _latestData;

        protected override void Init()
        {
            lock (_syncRoot)
            {
                _latestData = default(TData);
                _dataAvailableEvent.Reset();
            }
            // Each worker captures its own flag, so after Reset and then Init the old loop still
            // sees false and exits while the new loop runs.
            var isRunning = new AtomicBool(true);
            _isRunning = isRunning;
            _dataProcessingTask = Task.Factory.StartNew(() => DataProcessing(isRunning), TaskCreationOptions.LongRunning);
        }

        protected override void Reset()
        {
            lock (_syncRoot)
            {
                _latestData = default(TData);
                _dataAvailableEvent.Reset();
            }
            // The worker is not joined; it sees the flag only after its current wait returns, up
            // to 2 seconds later.
            _isRunning.Set(false);
            _dataProcessingTask = null;
        }

        /// <summary>
        /// Overwrites any item the worker has not yet taken, so items in between are dropped.
        /// </summary>
        public override void Add(TData data)
        {
            lock (_syncRoot)
            {
                _latestData = data;
                _dataAvailableEvent.Set();
            }
        }

        private void DataProcessing(AtomicBool isRunning)
        {
            while (isRunning.Get())
            {
                // The 2000 ms timeout makes the loop recheck its flag regularly even when no data
                // arrives.
                if (_dataAvailableEvent.WaitOne(2000))
                {
                    TData data = default(TData);

                    lock (_syncRoot)
                    {
                        data = _latestData;
                        _latestData = default(TData);
                    }

                    // The slot can be empty here, for example: Add(a) wakes the worker, Add(b)
                    // signals again before the lock, the worker takes b, and the next wake-up
                    // finds nothing and skips.
                    if (data != null)
                    {
                        OnData(data);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the worker through Reset and then releases the wait handle.
        /// </summary>
        public void Dispose()
        {
            Reset();
            _dataAvailableEvent.Dispose();
            _dataAvailableEvent = null;
        }
    }
}
