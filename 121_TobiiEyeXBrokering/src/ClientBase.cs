/*
 * Owns one client connection and carries messages in both directions. Incoming streams are queued
 * as actions, deserialized, and callback requests are passed to the subclass's DispatchRequest;
 * the result goes back as a callback response tagged with the request's id. Outgoing messages are
 * turned into property bags, serialized to a stream and written to the connection. The connection
 * field is shared by the send path, disposal and the close handler, and it is set to null under
 * _connectionLock when the connection closes or the client is disposed.
 */
namespace Tobii.EyeX.Brokering
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading.Tasks;

    using Agents;
    using Communication;
    using Serializers;
    using MessageModel;

    using Common.Extensions;
    using Common.PropertyBag;
    using Tobii.EyeX.Framework;
    using Tobii.Tech.NETCommon.Processes;
    using Tobii.Tech.NETCommon.ClrExtensions;

    using Experience.Logging.Abstractions;

    using Foundation;
    using Tobii.Interaction.Framework;

    public abstract class ClientBase : DisposableBase
    {
        #region Private Members ###################################################################

        private readonly IMessageSerializer _serializer;
        /// <summary>
        /// Holds the work queued by ConnectionOnMessageReceived. It is started in
        /// InitializeConnection and reset on Close, on connection close and on dispose.
        /// </summary>
        private readonly ActionQueue _actionQueue;

        /// <summary>
        /// Becomes null once the connection closes or the client is disposed. ClientId, IsConnected
        /// and SendData all read null as disconnected.
        /// </summary>
        private IClientConnection _connection;
        
        #endregion

        #region Constructors, Initializers & Destructors ##########################################
        
        protected ClientBase(IClientConnection connection, IMessageSerializer serializer)
        {
            _actionQueue = new ActionQueue();
            _connection = connection;
            _serializer = serializer;
            // Handlers are attached before InitializeConnection starts the connection. They are
            // removed only in DisposeManagedResources.
            _connection.MessageReceived += ConnectionOnMessageReceived;
            _connection.Closed += ConnectionOnClosed;
        }

        #endregion

        #region Public Methods & Events ###########################################################

        #region Events & Delegates

        public event EventHandler ConnectionClosed;

        #endregion

        #region Methods

        /// <summary>
        /// The queue is started before the connection, and the subclass hook runs last, after both
        /// are up.
        /// </summary>
        public void InitializeConnection()
        {
            _actionQueue.Init();
            _connection.Initialize();
            OnInitialized();
        }

        /// <summary>
        /// Resets the queue, then closes the connection if one is still held. The field itself is
        /// cleared only in ConnectionOnClosed or on dispose.
        /// </summary>
        public void Close()
        {
            _actionQueue.Reset();
            _connection?.Close();
        }

        #endregion

        #region Properties

        public string ClientId
        {
            // Gives an empty string rather than null when there is no connection or it has no
            // AgentId.
            get { return _connection?.AgentId ?? String.Empty; }
        }

        public bool IsConnected
        {
            // Only tests whether the connection field is still set. It turns false after
            // ConnectionOnClosed or dispose.
            get { return _connection != null; }
        }

        #endregion

        #endregion

        #region Protected Methods

        #region Properties

        protected string AgentIdPrefix
        {
            // For client id "abc" this gives "abc/"; with no connection it is just "/".
            get { return ClientId + '/'; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Not-connected and invalid-connection exceptions are rethrown so callers learn the link
        /// is gone. Any other failure while converting, serializing or sending is logged and
        /// swallowed.
        /// </summary>
        protected void SendMessage(Message message)
        {
            try
            {
                var messageBag = message.ToPropertyBag();
                Stream serializedData = _serializer.Serialize(messageBag);

                SendData(serializedData);
            }
            catch (ClientNotConnectedException)
            {
                throw;
            }
            catch (InvalidClientConnectionException)
            {
                throw;
            }
            catch (Exception e)
            {
                this.LogWarning("Send message failed", e);
            }
        }

        protected override void DisposeManagedResources()
        {
            this.LogInfo("Disposing Client: " + ClientId);

            // Reset, unsubscribe and dispose run under the same lock that ConnectionOnClosed uses.
            // Whichever runs second finds the field already null and leaves it alone.
            lock (_connectionLock)
            {
                _actionQueue.Reset();

                if (_connection != null)
                {
                    // Handlers are removed before disposing, so no later message or close event
                    // from this connection reaches the client.
                    _connection.MessageReceived -= ConnectionOnMessageReceived;
                    _connection.Closed -= ConnectionOnClosed;
                    _connection.Dispose();

                    _connection = null;
                }
            }

            base.DisposeManagedResources();
        }

        #endregion

        #region Virtual Methods

        protected virtual void OnInitialized()
        {
        }

        protected abstract Task<IPropertyBag> DispatchRequest(RequestType requestType, IPropertyBag bodyBag);

        protected virtual void OnConnectionClosed()
        {
            ConnectionClosed.RaiseSafe(this, EventArgs.Empty, e =>
            {
                this.LogWarning("Connection closed error", e);
            });
        }

        #endregion

        #endregion

        #region Private Methods

        #region Methods

        private void ConnectionOnMessageReceived(object sender, MessageReceivedEventArgs<Stream> args)
        {
            // Dispatch runs as a queued action, and the catch stops an exception from one message
            // from leaving that action.
            _actionQueue.Add(() =>
            {
                try
                {
                    DispatchMessage(args.Message);    
                }
                catch (Exception e)
                {
                    this.LogWarning("Failed to dispatch message", e);
                }
            });
        }

        private void SendData(Stream data)
        {
            // After disposal a send is dropped silently instead of throwing.
            if (IsDisposed)
            {
                return;
            }

            lock (_connectionLock)
            {
                // A connection that has already closed gives ClientNotConnectedException, which
                // SendMessage passes on to its caller.
                if (_connection == null)
                {
                    throw new ClientNotConnectedException();
                }
            }

            try
            {
                _connection.SendData(data);
            }
            catch (ClientNotConnectedException)
            {
                throw;
            }
            catch (InvalidClientConnectionException)
            {
                throw;
            }
            catch (Exception e)
            {
                this.LogWarning("Send data failed", e);
            }
        }

        private void DispatchMessage(Stream message)
        {
            if (!DeserializeMessage(message, out IPropertyBag messageBag, out MessageType messageType))
            {
                return;
            }

            // Only callback requests are acted on; every other type is logged and dropped.
            switch (messageType)
            {
                case MessageType.CallbackRequest:
                    // Blocks the queued action until the request has been dispatched and the reply
                    // sent.
                    HandleRequest(messageBag).Wait();
                    break;
                default:
                    this.LogWarning("Ignoring message with unknown type: " + messageType);
                    return;
            }
        }

        /// <summary>
        /// Returns false, with a null bag and MessageType.Invalid, when the stream cannot be
        /// deserialized or lacks Header or MessageType. The cause is logged.
        /// </summary>
        private bool DeserializeMessage(Stream message, out IPropertyBag messageBag, out MessageType messageType)
        {
            try
            {
                messageBag = _serializer.Deserialize(message);
                var headerBag = messageBag.GetValue<IPropertyBag>("Header");
                messageType = headerBag.GetValue<MessageType>("MessageType");
            }
            catch (Exception e)
            {
                this.LogWarning("Invalid message", e);
                messageBag = null;
                messageType = MessageType.Invalid;
                return false;
            }
            return true;
        }

        private async Task HandleRequest(IPropertyBag requestBag)
        {
            IPropertyBag responseBag = null;
            int? requestId = null;

            try
            {
                var headerBag = requestBag.GetValue<IPropertyBag>("Header");
                var metadataBag = headerBag.GetValue<IPropertyBag>("Metadata");
                // The body is optional and comes through as default when absent. Header, Metadata,
                // RequestType and RequestId are all required.
                var bodyBag = requestBag.GetValueOrDefault<IPropertyBag>("Body");
                var requestType = metadataBag.GetValue<RequestType>("RequestType");
                // If any header field fails to read, requestId stays null and the method returns
                // without replying.
                requestId = metadataBag.GetValue<int>("RequestId");

                responseBag = await DispatchRequest(requestType, bodyBag).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                this.LogWarning($"Error while dispatching: {requestBag.ToJson(true)}", e);
            }

            if (!requestId.HasValue)
            {
                return;
            }

            // The reply's metadata carries only the RequestId of the request it answers.
            var metadataBuilder = new PropertyBagBuilder();
            metadataBuilder.Add("RequestId", requestId.Value);
            var metadataPropertyBag = metadataBuilder.Build();

            Message message = new Message(MessageType.CallbackResponse, responseBag, metadataPropertyBag);
            try
            {
                SendMessage(message);
            }
            catch (Exception e)
            {
                this.LogWarning("HandleRequest failed to send message request", e);
            }
        }

        private void ConnectionOnClosed(object sender, EventArgs eventArgs)
        {
            // Subscribers are notified first, while ClientId still reports the connection's
            // AgentId.
            OnConnectionClosed();
            lock (_connectionLock)
            {
                _actionQueue.Reset();

                // The field is already null if the client was disposed, possibly from inside the
                // notification above.
                if (_connection == null)
                {
                    return;
                }
                _connection.Dispose();
                _connection = null;
            }
        }


        #endregion

        #region Fields

        /// <summary>
        /// Guards changes to _connection among disposal, the close handler and the connected check
        /// in SendData.
        /// </summary>
        private readonly object _connectionLock = new object();
        
        #endregion

        #endregion
    }
}
