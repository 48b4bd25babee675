namespace Tobii.GazeSelection.Common.InputArgument
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Threading;
    using System.Threading.Tasks;
    using ZalreRia.SharedComponents.Logging;

    public class InputArgumentsReceivedEventArgs : EventArgs
    {
        public InputArgumentsReceivedEventArgs(IEnumerable<string> args)
        {
            Args = args;
        }

        public IEnumerable<string> Args { get; private set; }
    }

    /// <summary>
    /// Receives the arguments that later launches send to the running program.
    /// </summary>
    public interface IInputArgumentsReader : IDisposable
    {
        event EventHandler<InputArgumentsReceivedEventArgs> NewInputArgumentReceived;

        void Start();
    }

    /// <summary>
    /// The server end of the named pipe later launches write to (byte mode): each connection
    /// carries one launch's arguments, one a line, and is reported once the writer closes it. The
    /// pipe stays open for further launches until the reader is disposed.
    /// </summary>
    public class InputArgumentsReader : IInputArgumentsReader
    {
        private readonly string _pipeName;
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public InputArgumentsReader(string pipeName)
        {
            _pipeName = pipeName;
        }

        public event EventHandler<InputArgumentsReceivedEventArgs> NewInputArgumentReceived;

        public void Start()
        {
            Task.Run(ReadLaunchesAsync);
        }

        public void Dispose()
        {
            _cancellation.Cancel();
        }

        /// <summary>
        /// The next listener is opened as soon as a launch has connected, so that a launch right
        /// after it finds the pipe open.
        /// </summary>
        private async Task ReadLaunchesAsync()
        {
            NamedPipeServerStream listener = null;
            try
            {
                while (!_cancellation.IsCancellationRequested)
                {
                    var args = new List<string>();
                    try
                    {
                        listener = listener ?? OpenListener();
                        await listener.WaitForConnectionAsync(_cancellation.Token).ConfigureAwait(false);
                        var connected = listener;
                        listener = OpenListener();
                        using (var reader = new StreamReader(connected))
                        {
                            string line;
                            while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                            {
                                args.Add(line);
                            }
                        }
                    }
                    catch (IOException e)
                    {
                        Log.Warn("Reading the arguments of another launch failed.", e);
                        listener?.Dispose();
                        listener = null;
                        await Task.Delay(1000, _cancellation.Token).ConfigureAwait(false);
                        continue;
                    }

                    NewInputArgumentReceived?.Invoke(this, new InputArgumentsReceivedEventArgs(args));
                }
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                listener?.Dispose();
            }
        }

        private NamedPipeServerStream OpenListener()
        {
            return new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }
    }
}
