/*
 * Passes stream data from producer threads to a single background consumer thread through a
 * bounded blocking queue, keeping arrival order. The Init override drains leftover items, creates
 * a fresh cancellation token and starts the worker. The Reset override cancels that token and
 * waits for the worker to exit. Between a Reset and the next Init, Add drops incoming data.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Tech.NETCommon.TrackingDevice.StreamHandling.Subscriptions
{
    internal sealed class BlockingQueueDataHandler<TData> : StreamDataHandlerBase<TData>, IDisposable where TData : class
    {
        private Thread _processDataThread;
        private readonly BlockingCollection<TData> _collection;

        private CancellationTokenSource _cancellationTokenSource;

        public BlockingQueueDataHandler(int maxSize = Int32.MaxValue)
        {
            // maxSize bounds the queue. With a smaller bound, Add blocks until the worker frees
            // space or the token is cancelled.
            _collection = new BlockingCollection<TData>(new ConcurrentQueue<TData>(), maxSize);
        }

        protected override void Init()
        {
            //clear possible old data
            while (_collection.TryTake(out _))
            {
            }

            _cancellationTokenSource = new CancellationTokenSource();
            _processDataThread = new Thread(ProcessData)
            {
                IsBackground = true
            };
            _processDataThread.Start();
        }

        protected override void Reset()
        {
            _cancellationTokenSource.Cancel();
            // Join waits until ProcessData observes the cancellation and leaves its loop, so the
            // worker thread has ended by the time Reset returns.
            _processDataThread.Join();
        }

        public override void Add(TData data)
        {
            try
            {
                _collection.Add(data, _cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                //adding is not allowed
            }
            catch (Exception ex)
            {
                this.LogDebug("Adding data raised error: " + ex.Message, ex);
            }
        }

        private void ProcessData()
        {
            while (true)
            {
                try
                {
                    var data = _collection.Take(_cancellationTokenSource.Token);
                    // Any exception from OnData other than OperationCanceledException is logged,
                    // and the loop moves on to the next item.
                    OnData(data);
                }
                catch (OperationCanceledException)
                {
                    //exit of blocking
                    break;
                }
                catch (Exception ex)
                {
                    this.LogError("Taking data raised error: " + ex.Message, ex);
                }
            }
        }

        public void Dispose()
        {
            _collection?.Dispose();
            _cancellationTokenSource?.Dispose();
        }
    }
}
