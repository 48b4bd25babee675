/*
 * Polls a status service on the local machine over TCP and publishes the result as a DeviceState.
 * A one-shot timer fires OnPollDevice, which connects a socket asynchronously, sends a single
 * query byte and reads a one-byte reply. The reply is mapped to a DeviceState, and any failure
 * becomes NotConnected. Each poll re-arms the timer when it finishes, so after Start the 2000 ms
 * gap is counted from the end of the previous poll. A static event marks a poll in progress, so
 * Dispose can wait briefly for it before disposing the timer.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Extensions;
using Tobii.Experience.Logging.Abstractions;
using Timer = System.Timers.Timer;

namespace Tobii.EyeX.EyeTracking
{
    [Export]
    [Export(typeof(ITetServerStatusProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TetServiceStatusProvider : ITetServerStatusProvider
    {
        /// <summary>
        /// Loopback address, so only a service on this machine is polled.
        /// </summary>
        private const string TetServiceEndPoint = "127.0.0.1";
        private const int TetServicePort = 4466;
        private const int PollInterval = 2000; // poll interval in milliseconds
        /// <summary>
        /// Set by the Completed callback of the asynchronous connect. Auto-reset, so each WaitOne
        /// consumes exactly one signal.
        /// </summary>
        private readonly AutoResetEvent _connectedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Static, so it is shared by every instance. It starts signalled, so a Dispose before any
        /// poll does not wait; a poll resets it while it runs.
        /// </summary>
        private static readonly AutoResetEvent DisposeEvent = new AutoResetEvent(true);

        private Timer _pollTimer;
        /// <summary>
        /// Written either by the Completed callback or directly when the connect finishes
        /// synchronously, and read only after that point.
        /// </summary>
        private bool _connectionSuccess;

        private DeviceState _deviceState;

        public event EventHandler<DeviceState> DeviceStateChanged;

        public DeviceState DeviceState
        {
            get { return _deviceState; }
            set
            {
                // The event is raised only on a real change, so repeated polls that return the
                // same state stay silent.
                if (_deviceState != value)
                {
                    _deviceState = value;
                    DeviceStateChanged.Raise(this, value);
                }
            }
        }


        private bool _disposing;

        public TetServiceStatusProvider()
        {
            UpdateDeviceState(DeviceState.NotInitialized);
            // AutoReset is false, so each Start yields one Elapsed; the next poll is scheduled
            // from the finally block of QueryDeviceStatus.
            _pollTimer = new Timer {Interval = PollInterval, AutoReset = false};
            _pollTimer.Elapsed += OnPollDevice;
        }

        public void Start()
        {
            _pollTimer.Start();
        }

        public void Stop()
        {
            // Only cancels a pending tick: a poll already running still re-arms the timer in its
            // finally unless Dispose has set _disposing.
            _pollTimer.Stop();
        }

        private void OnPollDevice(object o, ElapsedEventArgs elapsedEventArgs)
        {
            try
            {
                // Cleared for the duration of the query; the finally sets it again even if the
                // query throws, so Dispose never waits on a finished poll.
                DisposeEvent.Reset();
                QueryDeviceStatus();
            }
            finally
            {
                DisposeEvent.Set();
            }
        }

        private void QueryDeviceStatus()
        {
            Socket socket = null;
            TetServiceState tetServiceState = TetServiceState.NotConnected;

            try
            {
                // The 500 ms receive timeout bounds the blocking Receive below; a timeout throws,
                // and the catch turns it into NotConnected.
                socket = new Socket(SocketType.Stream, ProtocolType.Tcp) {ReceiveTimeout = 500};
                
                //Connect async instead of sync
                var args = new SocketAsyncEventArgs
                {
                    RemoteEndPoint = new IPEndPoint(IPAddress.Parse(TetServiceEndPoint), TetServicePort)
                };
                args.Completed += (sender, socketEventArgs) =>
                {
                    _connectionSuccess = socketEventArgs.SocketError == SocketError.Success;
                    _connectedEvent.Set();
                };

                // If ConnectAsync completes synchronously it returns false and Completed is never
                // raised, so the result is read from args directly in that case.
                if (socket.ConnectAsync(args))
                {
                    // Waits with no timeout until the Completed callback has stored the connect
                    // result.
                    _connectedEvent.WaitOne();
                }
                else
                {
                    _connectionSuccess = args.SocketError == SocketError.Success;
                }
                args.Dispose();

                if (_connectionSuccess)
                {
                    //The status query command from server client protocol
                    byte[] requestBytes = {0x11};

                    socket.Send(requestBytes);

                    var receiveBytes = new byte[256];
                    // Receive returns 0 when the peer closes the connection without sending
                    // anything.
                    int bytesRec = socket.Receive(receiveBytes); //Blocking wait for reply
                    // Any reply length other than one leaves tetServiceState at NotConnected.
                    if (bytesRec == 1) // server only return one byte
                    {
                        // The raw byte is cast to the enum; values the switch does not name fall
                        // to its default, NotInitialized.
                        tetServiceState = (TetServiceState) receiveBytes[0];
                    }
                    else
                    {
                        this.LogInfo("TetServiceStatusProvider received no bytes on socket, consider not connected");
                    }
                }

                // When the connect failed, tetServiceState is still NotConnected and maps to
                // DeviceState.NotConnected.
                DeviceState newState = TetServiceStateToDeviceState(tetServiceState);
                UpdateDeviceState(newState);
            }
            catch (Exception)
            {
                // Parse, connect, send or receive-timeout failures all end here as NotConnected.
                UpdateDeviceState(DeviceState.NotConnected);
            }
            finally
            {
                if (socket != null)
                {
                    socket.Close();
                    socket.Dispose();
                }
                // Re-arming here is what keeps the polling loop going; once Dispose has set
                // _disposing, the loop ends after this poll.
                if (!_disposing)
                {
                    _pollTimer.Start();
                }
            }
        }

        private DeviceState TetServiceStateToDeviceState(TetServiceState tetServiceState)
        {
            // FirmwareVersionHigherThanTetService is treated the same as ReadyToUse; unknown
            // values fall to NotInitialized.
            switch (tetServiceState)
            {
                case TetServiceState.ReadyToUse:
                case TetServiceState.FirmwareVersionHigherThanTetService:
                    return DeviceState.ApplicationReady;
                case TetServiceState.Updating:
                    return DeviceState.FwUpgradeInProgress;
                case TetServiceState.UpdateComplete:
                    return DeviceState.FwUpgradeDone;
                case TetServiceState.UpdateFailed:
                    return DeviceState.FwUpgradeFailed;
                case TetServiceState.NotConnected:
                    return DeviceState.NotConnected;
                case TetServiceState.NotInitialized:
                    return DeviceState.NotInitialized;
                default:
                    return DeviceState.NotInitialized;
            }
        }

        private void UpdateDeviceState(DeviceState newState)
        {
            // The old value is read before assignment so the transition can be logged; the
            // property setter raises DeviceStateChanged.
            DeviceState oldState = DeviceState;
            DeviceState = newState;
            if (oldState != DeviceState)
            {
                this.LogInfo(string.Format("TetServiceStatusProvider changed state from {0} to {1}", oldState, newState));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // Set before stopping the timer, so an in-flight poll sees it in its finally and does
            // not restart the timer.
            _disposing = disposing;

            if (disposing && _pollTimer != null)
            {
                _pollTimer.Stop();
                // Returns at once if no poll is running; otherwise returns when the poll's finally
                // sets the event, or after 1000 ms.
                DisposeEvent.WaitOne(1000);
                // continue dispose of timer, request may still be running
                _pollTimer.Dispose();
                _pollTimer = null;
            }
        }
    }
}
