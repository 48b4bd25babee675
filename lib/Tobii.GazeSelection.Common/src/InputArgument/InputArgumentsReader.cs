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
    /// The server end of the named pipe later launches write to: each connection carries one
    /// launch's arguments, one a line, and is reported once the writer closes it. The pipe is
    /// opened again for the next launch until the reader is disposed.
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

        private async Task ReadLaunchesAsync()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                var args = new List<string>();
                try
                {
                    using (var pipe = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        await pipe.WaitForConnectionAsync(_cancellation.Token).ConfigureAwait(false);
                        using (var reader = new StreamReader(pipe))
                        {
                            string line;
                            while ((line = await reader.ReadLineAsync().ConfigureAwait(false)) != null)
                            {
                                args.Add(line);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (IOException e)
                {
                    Log.Warn("Reading the arguments of another launch failed.", e);
                    try
                    {
                        await Task.Delay(1000, _cancellation.Token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }

                    continue;
                }

                NewInputArgumentReceived?.Invoke(this, new InputArgumentsReceivedEventArgs(args));
            }
        }
    }
}
