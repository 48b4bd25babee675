/*
 * Polls a TCP service on the local machine every two seconds and publishes the state it reports. A
 * timer callback, serialized by a lock, connects, sends one byte, reads a one-byte reply and casts
 * it to TetServiceState. A failed connect, an exception or any other reply length gives
 * NotConnected. Every change goes through UpdateTetServiceStatus, which logs it and raises
 * TetServiceStatusUpdated, and Dispose stops the polling.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Tobii.EyeX.Common.Extensions;

namespace Tobii.EyeX.Server.Common
{
    public class TetServiceStatusProvider : ITetServerStatusProvider
    {
        private const int TetServicePort = 4466;
        public event EventHandler<TetServiceState> TetServiceStatusUpdated;
        private Timer _timer;
        /// <summary>
        /// Set by the Completed handler of an asynchronous connect so CheckStatus can block until
        /// that attempt ends; auto-reset, so each wait consumes one signal.
        /// </summary>
        private readonly AutoResetEvent connectedEvent = new AutoResetEvent(false);
        private readonly object _lockObject = new object();
        private bool _connectionSuccess;
        private TetServiceState _tetServiceState;

        public TetServiceStatusProvider()
        {
            // The field starts at ReadyToUse (0), so setting NotInitialized counts as a change and
            // is logged.
            UpdateTetServiceStatus(TetServiceState.NotInitialized);
            _timer = new Timer(CheckStatus);
            // First poll after 2000 ms, then every 2000 ms on thread-pool threads; a slow poll can
            // overlap the next tick, hence the lock in CheckStatus.
            _timer.Change(2000, 2000);
        }

        private void CheckStatus(object state)
        {
            lock (_lockObject)
            {
                Socket socket = null;
                try
                {
                    socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                    // A service that connects but never replies makes Receive throw after 500 ms,
                    // which falls through to NotConnected.
                    socket.ReceiveTimeout = 500;
                    var args = new SocketAsyncEventArgs { RemoteEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), TetServicePort) };
                    args.Completed += (sender, args1) =>
                    {
                        _connectionSuccess = args1.SocketError == SocketError.Success;
                        connectedEvent.Set();
                    };

                    // True means the connect is pending and Completed will fire later; false means
                    // it finished synchronously, Completed is not raised, and the result must be
                    // read from args.
                    if (socket.ConnectAsync(args))
                    {
                        connectedEvent.WaitOne();
                    }
                    else
                    {
                        _connectionSuccess = args.SocketError == SocketError.Success;
                    }
                    args.Dispose();

                    if (_connectionSuccess)
                    {
                        var bytes = new[] { (byte)0x11 };
                        socket.Send(bytes);
                        bytes = new byte[256];
                        var numBytesReceived = socket.Receive(bytes);
                        // Exactly one byte is required; e.g. a reply of 0x05 becomes
                        // FirmwareVersionHigherThanTetService, and any other byte value is cast
                        // unchecked.
                        if (numBytesReceived == 1)
                        {
                            UpdateTetServiceStatus((TetServiceState)bytes[0]);
                        }
                        else
                        {
                            this.LogInfo("TetServiceStatusProvider received no bytes on socket, consider not connected");
                            UpdateTetServiceStatus(TetServiceState.NotConnected);
                        }
                        // Skips the trailing NotConnected; the finally block still closes the
                        // socket.
                        return;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (socket != null)
                    {
                        socket.Close();
                        socket.Dispose();
                    }
                }
                // Reached after a failed connect or any exception.
                UpdateTetServiceStatus(TetServiceState.NotConnected);
            }
        }

        /// <summary>
        /// This method writes the backing field directly and raises the event once per real
        /// change, after the new value is stored.
        /// </summary>
        private void UpdateTetServiceStatus(TetServiceState newState)
        {
            var prevValue = TetServiceState;
            _tetServiceState = newState;
            if (prevValue != TetServiceState)
            {
                this.LogInfo(string.Format("TetServiceStatusProvider changed state from {0} to {1}", prevValue, newState));
                if (TetServiceState == TetServiceState.FirmwareVersionHigherThanTetService)
                {
                    this.LogWarning("Firmware version is higher than version of TETService, consider updating EyeX Engine");
                }
                TetServiceStatusUpdated.Raise(this, newState);
            }
        }

        public TetServiceState TetServiceState
        {
            get { return _tetServiceState; }
            // Unlike UpdateTetServiceStatus, this raises the event before storing the value and
            // does not log, so handlers reading TetServiceState still see the old state.
            set
            {
                if (_tetServiceState != value)
                {
                    TetServiceStatusUpdated.Raise(this, value);
                }
                _tetServiceState = value;
            }
        }

        public void Dispose()
        {
            // Null check makes repeated Dispose calls harmless; a poll already running still
            // completes.
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
