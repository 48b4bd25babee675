/*
 * Tracks whether a client connection is open and gives subclasses hooks around opening and closing
 * it. Initialize marks the connection as connected and then calls OnOpen. Close clears the flag
 * once under a lock, then runs OnClose followed by OnClosed, which raises Closed. Subclasses pass
 * incoming data up through OnMessageReceived, which raises MessageReceived and logs handler errors
 * as warnings.
 */
using System;
using System.IO;
using Tobii.EyeX.Brokering.MessageModel;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

#pragma warning disable 1591

namespace Tobii.EyeX.Brokering.Communication
{
    public abstract class ClientConnectionBase : DisposableBase, IClientConnection
    {
        public abstract void SendData(Stream data);

        private readonly object _closingLock = new object();

        private bool _isConnected;

        protected ClientConnectionBase(string agentId)
        {
            AgentId = agentId;
        }

        public string AgentId { get; internal set; }

        public bool IsConnected
        {
            get { return _isConnected; }
        }

        public void Initialize()
        {
            // The flag is set before OnOpen, so a Close reached during or after the hook is not
            // ignored.
            _isConnected = true;
            OnOpen();
        }

        public void Close()
        {
            lock (_closingLock)
            {
                // Only the first caller gets past this check. Later or concurrent callers return
                // here, so OnClose and Closed run at most once per open.
                if (!_isConnected)
                {
                    return;
                }
                _isConnected = false;
            }

            OnClose();
            OnClosed();
        }

        public event EventHandler<MessageReceivedEventArgs<Stream>> MessageReceived;
        public event EventHandler Closed;

        protected virtual void OnMessageReceived(Stream message)
        {
            MessageReceived.RaiseSafe(
                    this,
                    new MessageReceivedEventArgs<Stream>(message),
                    e => this.LogWarning("Error while receiving message", e));
        }

        protected virtual void OnClosed()
        {
            Closed.RaiseSafe(this, EventArgs.Empty);
        }

        protected virtual void OnOpen() { }

        protected virtual void OnClose() { }

    }
}
