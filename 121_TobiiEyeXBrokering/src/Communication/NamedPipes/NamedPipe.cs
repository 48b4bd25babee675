/*
 * Serves one end of a Windows named pipe in message mode, reading and writing on background tasks.
 * Run starts an asynchronous wait for a client. Once a client connects, it raises Connected and
 * starts the writer and a long-running reader, and it closes the pipe when both have finished.
 * Received messages are raised on thread-pool threads, and Write hands outgoing streams to the
 * writer. Close is reached from that completion or from Dispose; it cancels the shared token,
 * waits for the tasks, disconnects and disposes the stream, and raises Closed.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Tobii.EyeX.Brokering.MessageModel;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Brokering.Communication.NamedPipes
{
    public class NamedPipe : DisposableBase
    {
        private readonly NamedPipeWriter _writer;
        private readonly NamedPipeReader _reader;

        private Task _writeTask;
        private Task _readTask;

        private Task _connectionTask;

        private readonly object _closeLock = new object();
        /// <summary>
        /// The continuations in Run are scheduled with this token, and it is exposed through
        /// CancellationToken. Close cancels it first, so any of those continuations that have not
        /// started yet are cancelled instead of run.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public NamedPipe(string name, int maxConnections = 1)
        {
            Name = name;
            // maxConnections caps the server instances under this name and defaults to 1. The two
            // 10000 values are the input and output buffer sizes. Message mode keeps each write a
            // separate message for the reader.
            Stream = new NamedPipeServerStream(Name, PipeDirection.InOut, maxConnections, PipeTransmissionMode.Message, PipeOptions.Asynchronous, 10000, 10000);
            _writer = new NamedPipeWriter(this);
            _reader = new NamedPipeReader(this);
        }

        internal string Name { get; private set; }

        internal bool IsConnected
        {
            // Close sets Stream to null, so this also reports false once the pipe is closed.
            get { return Stream != null && Stream.IsConnected; }
        }

        internal NamedPipeServerStream Stream { get; private set; }

        internal CancellationToken CancellationToken
        {
            get { return _cancellationTokenSource.Token; }
        }

        public void Run()
        {
            this.LogInfo("Waiting for connection...");
            this.LogDebug("Waiting for connection: " + Name);

            // This returns at once, and the continuation below runs whenever the wait ends,
            // whether it succeeded or not.
            _connectionTask = Stream.WaitForConnectionAsync();

            _connectionTask.ContinueWith(
                getConnectionTask =>
                {
                    if (getConnectionTask.IsFaulted)
                    {
                        this.LogWarning("Error while getting connection on named pipe " + Name, getConnectionTask.Exception);
                        return;
                    }

                    var nps = Stream;
                    // Close may have run while waiting. In that case no Connected is raised and no
                    // tasks start.
                    if (nps == null || !nps.IsConnected) return;

                    this.LogInfo("Got connection");
                    this.LogDebug("Got connection: " + Name);

                    Connected.Raise(this, EventArgs.Empty);

                    this._writeTask = Task.Factory.StartNew(() =>
                    {
                        if (this._writer != null) this._writer.Run();
                    });

                    // _readTask ends up holding the continuation, not the reader task itself. When
                    // the reader's Run returns, the writer is woken so its task can end as well.
                    // Because the continuation uses CancellationToken, it is cancelled instead if
                    // Close has already begun.
                    this._readTask = Task.Factory.StartNew(() =>
                    {
                        if (this._reader != null) this._reader.Run(OnMessageReceived);
                    }, TaskCreationOptions.LongRunning).ContinueWith(t =>
                    {
                        _writer.Awake();
                    }, CancellationToken);

                    // When both tasks are done, each failure is logged, with IOException logged
                    // only at info level, and the pipe is then closed. This step is skipped if the
                    // token was already cancelled.
                    Task.Factory.ContinueWhenAll(
                            new[] { _writeTask, _readTask },
                            tasks =>
                            {
                                foreach (var t in tasks)
                                {
                                    if (t.IsFaulted && t.Exception != null)
                                    {
                                        var baseException = t.Exception.GetBaseException();
                                        if (baseException is IOException)
                                        {
                                            this.LogInfo("IOException on completion: " + t.Exception.Message);
                                        }
                                        else
                                        {
                                            this.LogWarning("Error while completing task", t.Exception);
                                        }
                                    }
                                }
                                Close();
                            }, CancellationToken);
                });
        }

        public void Write(Stream message)
        {
            _writer.Write(message);
        }

        public event EventHandler Connected;
        public event EventHandler<MessageReceivedEventArgs<Stream>> MessageReceived;
        public event EventHandler Closed;

        protected virtual void OnMessageReceived(Stream message)
        {
            // Handlers run on a thread-pool thread, so the reader's callback returns at once. As a
            // result, handlers for consecutive messages may overlap or finish out of order.
            ThreadPool.QueueUserWorkItem(_ => MessageReceived.RaiseSafe(
                this,
                new MessageReceivedEventArgs<Stream>(message),
                e => this.LogWarning("Error when receiving message", e)));
        }

        protected virtual void OnClosed()
        {
            this.LogInfo("Connection closed");
            this.LogDebug("Connection closed: " + Name);
            Closed.RaiseSafe(this, new EventArgs());
        }

        protected override void DisposeManagedResources()
        {
            Close();
            base.DisposeManagedResources();
        }

        private void Close()
        {
            if (!_cancellationTokenSource.IsCancellationRequested)
            {
                _cancellationTokenSource.Cancel();
            }

            // Stream is null once an earlier Close has finished, so repeated calls stop here.
            if (Stream == null)
            {
                return;
            }

            try
            {
                if (_readTask != null)
                {
                    _readTask.Wait(_cancellationTokenSource.Token);
                }
            }
            catch (Exception e)
            {
                // Failures while waiting are only logged at debug level, and closing goes on.
                this.LogDebug("Exception while closing read pipe: " + e.Message);
            }

            try
            {
                if (_writeTask != null)
                {
                    // As in Run, the writer is woken before its task is waited on.
                    _writer.Awake();
                    _writeTask.Wait(_cancellationTokenSource.Token);
                }
            }
            catch (Exception e)
            {
                this.LogDebug("Exception while closing write pipe: " + e.Message);
            }

            // The lock together with the second null check below ensures only one caller
            // disconnects, disposes and raises Closed. Any caller that comes later finds Stream
            // null.
            lock (_closeLock)
            {
                // After closing, the pipe no longer holds references to any Connected handler.
                Connected = null;

                if (IsConnected)
                {
                    Stream.Disconnect();
                }

                if (Stream != null)
                {
                    _writer.Dispose();

                    this.LogInfo("Closing pipe");
                    this.LogDebug("Closing pipe: " + Name);
                    Stream.Close();

                    try
                    {
                        // The connection wait is waited on only after the stream is closed and
                        // before it is disposed, and whatever it ends with is only logged.
                        _connectionTask?.Wait();
                    }
                    catch (Exception e)
                    {
                        this.LogDebug("Exception while waiting for connection: " + e.Message);
                    }
                    Stream.Dispose();
                    // Stream is set to null before OnClosed, so a Closed handler that disposes
                    // this pipe again returns at the null check above.
                    Stream = null;

                    OnClosed();
                }
            }
        }
    }
}
