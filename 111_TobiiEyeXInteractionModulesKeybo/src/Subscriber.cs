/*
 * Serves one client process over its own outbound named pipe, created in the constructor. Run
 * starts a background loop that waits for the client to connect, sends the getter's current
 * message, then blocks on a wait handle. Send writes UTF-8 text while connected. When the pipe is
 * not connected or an unexpected error occurs, Send disconnects and signals the handle so the loop
 * waits for a new connection. Disposal cancels and signals so the loop can end.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using View = System.IO.Pipes.PipeDirection;
using Option = System.IO.Pipes.PipeOptions;
using Transmstion = System.IO.Pipes.PipeTransmissionMode;
using NamedPipe = System.IO.Pipes.NamedPipeServerStream;

using Tobii.Tech.NETCommon.ClrExtensions;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Modules.KeyboardLight
{
    public class Subscriber : DisposableBase
    {
        private readonly string _pipeName;
        private readonly Func<string> _onConnectedMessageGetter;
        /// <summary>
        /// Single-instance, write-only server pipe; its name is what the publish service sent to
        /// the client.
        /// </summary>
        private readonly NamedPipe _pipe;

        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne of the Run loop.
        /// </summary>
        private readonly AutoResetEvent _waitHandle = new AutoResetEvent(false);
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        public int ProcessId { get; private set; }


        public Subscriber(int processId, string pipeName, Func<string> onConnectedMessageGetter)
        {
            ProcessId = processId;
            _pipeName = pipeName;
            _onConnectedMessageGetter = onConnectedMessageGetter;
            _pipe = new NamedPipe(pipeName, View.Out, 1, Transmstion.Byte, options: Option.Asynchronous);
        }

        public void Run()
        {
            Task.Run(async () =>
            {
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    await Task.Factory.FromAsync(_pipe.BeginWaitForConnection, _pipe.EndWaitForConnection, null);
                    await Send(_onConnectedMessageGetter.Invoke());

                    // Holds the background thread while the client stays connected; Publish writes
                    // through Send in the meantime.
                    _waitHandle.WaitOne();
                }
            });

        }

        public async Task Send(string content, int timeOut = 1000)
        {
            try
            {
                // When not connected, the write is skipped and the connection reset instead.
                if (_pipe.IsConnected)
                {
                    var bytes = Encoding.UTF8.GetBytes(content);
                    await _pipe.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
                    await _pipe.FlushAsync();
                }
                else
                {
                    ResetConnection();
                }
            }
            catch (TimeoutException exception)
            {
                // Timeouts and IO errors are only logged, and the connection is left as it is.
                this.LogDebug(string.Format("Error sending update to client {0}: {1}", _pipeName, exception));
            }
            catch (System.IO.IOException exception)
            {
                this.LogDebug(string.Format("Error sending update to client {0}: {1}", _pipeName, exception));
            }
            catch (Exception exception)
            {
                // Any other error is logged as an error and triggers a reset.
                this.LogError(string.Format("Error sending update to client {0}: ", _pipeName), exception);
                ResetConnection();
            }
        }

        private void ResetConnection()
        {
            try
            {
                // Disconnect throws InvalidOperationException when no client is connected; it is
                // ignored so the signal below still happens.
                _pipe.Disconnect();
            }
            catch (InvalidOperationException)
            {
            }

            // Wakes the Run loop so it goes back to waiting for a connection.
            _waitHandle.Set();
        }

        protected override void DisposeManagedResources()
        {
            // Cancelled before signalling so the woken loop sees cancellation and exits.
            _cancellationTokenSource.Cancel();
            _waitHandle.Set();
            if (_pipe.IsConnected)
            {
                _pipe.Disconnect();
            }
            _waitHandle.Dispose();
            _pipe.Dispose();
        }
    }
}
