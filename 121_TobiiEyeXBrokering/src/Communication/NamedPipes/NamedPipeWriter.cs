/*
 * Queues outgoing streams and copies them to a named pipe from one background thread. Write
 * enqueues a message and calls Awake, which signals _waitHandle from a task; the thread loop
 * drains the queue in WriteData, then blocks in WaitForMessages until signalled, and ends when the
 * pipe disconnects or its token is cancelled. Run must be called to start the thread; Dispose
 * wakes it, joins it and then releases the wait handle.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Brokering.Communication.NamedPipes
{
    /// <summary>
    /// Writer instance that allows to write messages to a <see cref="NamedPipe"/> instance.
    /// </summary>
    internal sealed class NamedPipeWriter : IDisposable
    {
        private readonly NamedPipe _pipe;
        private readonly ConcurrentQueue<Stream> _writeQueue = new ConcurrentQueue<Stream>();
        /// <summary>
        /// Starts signalled so the first WaitForMessages passes; being auto-reset, each Set
        /// releases exactly one wait.
        /// </summary>
        private readonly AutoResetEvent _waitHandle = new AutoResetEvent(true);
        /// <summary>
        /// Guards _disposed and the wait handle together, so Awake never calls Set on a disposed
        /// handle.
        /// </summary>
        private readonly object _disposeLock = new object();
        private bool _disposed;
        private Thread _messageThread;

        public NamedPipeWriter(NamedPipe pipe)
        {
            _pipe = pipe;
        }

        public Task Run()
        {
            return new TaskCompletionSource<object>().Work(source =>
            {
                _messageThread = new Thread(() =>
                {
                    while (_pipe.IsConnected && !_pipe.CancellationToken.IsCancellationRequested)
                    {
                        WriteData();
                        WaitForMessages();
                    }

                    // Completes the returned task once the loop has exited.
                    source.TrySetResult(null);
                });

                // A background thread does not keep the process alive on its own.
                _messageThread.IsBackground = true;
                _messageThread.Start();
            });
        }

        public void Write(Stream message)
        {
            // Enqueued before signalling, so the woken thread finds the message in the queue.
            _writeQueue.Enqueue(message);
            Awake();
        }

        public void Awake()
        {
            // Signals from a task, so Write returns without contending for _disposeLock.
            Task.Factory.StartNew(() =>
            {
                lock (_disposeLock)
                {
                    if (_disposed)
                    {
                        return;
                    }

                    _waitHandle.Set();
                }
            });
        }

        private void Dispose(bool disposing)
        {
            lock (_disposeLock)
            {
                if (_disposed)
                {
                    return;
                }

                if (disposing)
                {
                    // Wakes the writer thread so it rechecks its loop condition.
                    _waitHandle.Set();
                }
            }

            // Join runs outside the lock so Awake can still signal the writer thread meanwhile.
            if (disposing && _messageThread != null)
            {
                _messageThread.Join();
            }

            lock (_disposeLock)
            {
                if (_disposed)
                {
                    return;
                }

                if (disposing)
                {
                    // Disposed only after the join, and _disposed is set under the same lock, so
                    // pending Awake tasks then skip Set.
                    _waitHandle.Dispose();
                }

                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Helper function to write the data to a pipe.
        /// </summary>
        private void WriteData()
        {
            try
            {
                Stream message;
                // Messages go out in enqueue order, each copied from its current position with a
                // 4096-byte buffer.
                while (_writeQueue.TryDequeue(out message) && _pipe.IsConnected && !_pipe.CancellationToken.IsCancellationRequested)
                {
                    message.CopyTo(_pipe.Stream, 4096);
                }
            }
            catch (Exception e)
            {
                // An error ends this pass after logging; messages still queued wait for the next
                // pass.
                this.LogWarning("Error while writing data", e);
            }

        }

        /// <summary>
        /// Helper function to hang the main loop
        /// </summary>
        private void WaitForMessages()
        {
            if (!_pipe.IsConnected)
            {
                return;
            }

            if (_pipe.CancellationToken.IsCancellationRequested)
            {
                return;
            }

            // Blocks only when nothing is queued, so a message enqueued during WriteData is
            // written without another signal.
            if (_writeQueue.IsEmpty)
            {
                _waitHandle.WaitOne();
            }
        }
    }
}
