/*
 * Adapts a Fleck websocket connection to ClientConnectionBase. Incoming text messages become
 * streams that are handed to OnMessageReceived, and outgoing streams are read as text and sent.
 * Socket close and error events both lead to Close. The OnClose override then closes and drops the
 * socket before the base logic runs.
 */
using System;
using Fleck;
using Tobii.EyeX.Common.Extensions;
using Stream = System.IO.Stream;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Brokering.Communication.WebSockets
{
    public class WebSocketClientConnection : ClientConnectionBase
    {
        private IWebSocketConnection _socketConnection;

        public WebSocketClientConnection(string agentId, IWebSocketConnection socketConnection)
            : base(agentId)
        {
            // A missing connection info, a missing origin and the literal string "null" all fall
            // back to localhost, so Origin is set in every case that does not throw.
            if (socketConnection.ConnectionInfo == null 
                || socketConnection.ConnectionInfo.Origin == null 
                || socketConnection.ConnectionInfo.Origin == "null")
            {
                // Some browsers may report 'null' as origin if testing from a local file.
                Origin = new Uri("http://localhost");
            }
            else
            {
                Origin = new Uri(socketConnection.ConnectionInfo.Origin);
            }
            _socketConnection = socketConnection;
            // OnMessage and OnClose are assigned, replacing any earlier handler, while
            // SocketOnError is added to the existing OnError handlers.
            _socketConnection.OnMessage = SocketOnMessage;
            _socketConnection.OnClose = SocketOnClose;
            _socketConnection.OnError += SocketOnError;
        }

        public string ClientIpAddress
        {
            get { return _socketConnection.ConnectionInfo.ClientIpAddress; }
        }

        public Uri Origin { get; private set; }

        public override void SendData(Stream data)
        {
            // Data sent while the connection is not connected is discarded without logging.
            if (!IsConnected)
            {
                return;
            }

            // The stream is read as text from its current position to the end. The reader is not
            // disposed, so the caller's stream is not closed here.
            string json = new System.IO.StreamReader(data).ReadToEnd();
            try
            {
                _socketConnection.Send(json);
            }
            catch (Exception ex)
            {
                this.LogWarning(
                    String.Format("Failed to write on websocket connection (it may have been shut down but not handled yet, so this is probably all right). Exception message: {0}", ex.Message));
            }
        }

        protected override void OnClose()
        {
            try
            {
                // Nulling the field makes later OnClose calls skip the socket close. A failure
                // while closing is only logged, so base.OnClose still runs.
                if (_socketConnection != null)
                {
                    _socketConnection.Close();
                    _socketConnection = null;
                }
            }
            catch (Exception ex)
            {
                this.LogWarning(ex.Message);
            }
            base.OnClose();
        }

        private void SocketOnMessage(string message)
        {
            Stream messageStream = message.ToStream();
            OnMessageReceived(messageStream);
        }

        private void SocketOnError(Exception ex)
        {
            this.LogWarning(ex.Message);
            // An error is handled like a close after its message is logged.
            Close();
        }

        private void SocketOnClose()
        {
            this.LogInfo("Closing connection");
            Close();
        }
    }
}
