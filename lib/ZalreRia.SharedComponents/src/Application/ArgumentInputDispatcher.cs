namespace ZalreRia.SharedComponents.Application
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Pipes;
    using System.Text;
    using System.Threading;
    using Logging;

    /// <summary>
    /// Carries the command-line arguments of later instances to the running one over a named pipe
    /// (byte mode): each message is the argument count followed by the arguments. Received
    /// arguments are raised on the listening thread.
    /// </summary>
    public sealed class ArgumentInputDispatcher : IDisposable
    {
        private const int ConnectTimeoutMilliseconds = 5000;

        private readonly string _pipeName;
        private Thread _listener;
        private volatile bool _isClosing;

        public ArgumentInputDispatcher(string name)
        {
            _pipeName = name;
        }

        public event EventHandler<ArgumentInputReceivedEventArgs> ArgumentInputReceived;

        /// <summary>
        /// Starts listening for the arguments of later instances.
        /// </summary>
        public void Open()
        {
            if (_listener != null)
            {
                return;
            }

            _isClosing = false;
            // The pipe is created before Open returns, so a later instance can connect at once.
            var pipe = CreatePipe();
            _listener = new Thread(() => Listen(pipe)) { IsBackground = true, Name = "ArgumentInputDispatcher" };
            _listener.Start();
        }

        public void Close()
        {
            var listener = _listener;
            if (listener == null)
            {
                return;
            }

            _isClosing = true;
            _listener = null;

            // A connection of our own wakes the listener from its wait so that it sees the close.
            try
            {
                using (var client = new NamedPipeClientStream(".", _pipeName, PipeDirection.Out))
                {
                    client.Connect(ConnectTimeoutMilliseconds);
                }
            }
            catch (Exception e) when (e is IOException || e is TimeoutException)
            {
                Log.Warn("Could not wake the argument listener.", e);
            }

            listener.Join(ConnectTimeoutMilliseconds);
        }

        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Sends <paramref name="args"/> to the instance listening under <paramref name="name"/>.
        /// </summary>
        public static void Forward(string name, string[] args)
        {
            using (var client = new NamedPipeClientStream(".", name, PipeDirection.Out))
            {
                client.Connect(ConnectTimeoutMilliseconds);
                using (var writer = new BinaryWriter(client, Encoding.UTF8))
                {
                    writer.Write(args.Length);
                    foreach (var arg in args)
                    {
                        writer.Write(arg);
                    }
                }
            }
        }

        private NamedPipeServerStream CreatePipe()
        {
            return new NamedPipeServerStream(_pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte);
        }

        private void Listen(NamedPipeServerStream pipe)
        {
            while (true)
            {
                string[] args = null;
                using (pipe)
                {
                    pipe.WaitForConnection();
                    if (_isClosing)
                    {
                        return;
                    }

                    try
                    {
                        args = Read(pipe);
                    }
                    catch (EndOfStreamException e)
                    {
                        Log.Warn("Incomplete arguments received from another instance.", e);
                    }
                }

                // A new pipe is listening before the arguments are handled, so the next instance
                // need not wait for the handlers.
                pipe = CreatePipe();
                if (args != null)
                {
                    ArgumentInputReceived?.Invoke(this, new ArgumentInputReceivedEventArgs(args));
                }
            }
        }

        private static string[] Read(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8);
            var count = reader.ReadInt32();
            var args = new List<string>(count);
            for (var i = 0; i < count; i++)
            {
                args.Add(reader.ReadString());
            }

            return args.ToArray();
        }
    }
}
