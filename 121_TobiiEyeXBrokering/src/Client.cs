/*
 * Adds command handling and ordered notifications on top of ClientBase's connection and request
 * loop. ClientBase hands each decoded request to DispatchRequest. Command requests go through
 * HandleCommand and DispatchCommand to the command manager, and every other request type goes to
 * the overridable HandleCustomRequest. Outgoing notifications get a serial number from a counter
 * shared by all threads that send through this client.
 */
namespace Tobii.EyeX.Brokering
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using Framework;
    using Framework.States;
    using Communication;
    using Serializers;
    using MessageModel;

    using Common;
    using Common.PropertyBag;
    using Tobii.Tech.NETCommon.Timing;

    using Experience.Logging.Abstractions;

    using Foundation;
    using Tobii.Interaction.Framework;

    public abstract class Client : ClientBase
    {
        #region Private Members ###################################################################

        private readonly ICommandManager _commandManager;
        private readonly IStateManager _stateManager;
        /// <summary>
        /// Counter behind GetOrderedMessageSerialNumber. It starts at 0 and changes only through
        /// Interlocked, so the first number handed out is 1.
        /// </summary>
        private int _messageSerialNumber;
        private readonly ITimestamper _timestamper;

        #endregion

        #region Constructors, Initializers & Destructors ##########################################

        protected Client(IClientConnection connection, IMessageSerializer serializer, ICommandManager commandManager, IStateManager stateManager, ITimestamper timestamper) : base(connection, serializer)
        {
            _commandManager = commandManager;
            _stateManager = stateManager;
            _timestamper = timestamper;
        }

        #endregion

        #region Public Methods & Events ###########################################################

        #region Properties

        public ICommandManager CommandManager
        {
            get { return _commandManager; }
        }

        public IStateManager StateManager
        {
            get { return _stateManager; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Interlocked.Increment gives each caller a distinct number even when several threads send
        /// at once. After int.MaxValue it wraps to int.MinValue instead of throwing.
        /// </summary>
        protected int GetOrderedMessageSerialNumber()
        {
            return Interlocked.Increment(ref _messageSerialNumber);
        }

        #endregion

        #endregion

        #region Protected Methods

        #region Properties

        public bool IsAuthenticated { get; protected set; }
        public string AuthenticationMethod { get; protected set; }
        public string AppName { get; protected set; }
        public string CompanyName { get; protected set; }

        #endregion

        #region Methods

        /// <summary>
        /// The body is a bag holding NotificationType and the caller's Data. It is wrapped as a
        /// notification AsyncData and sent with ordered metadata carrying the next serial number.
        /// </summary>
        protected void SendNotification(NotificationType notificationType, IPropertyBag data)
        {
            var notificationBodyBuilder = new PropertyBagBuilder();
            notificationBodyBuilder.Add("NotificationType", notificationType);
            notificationBodyBuilder.Add("Data", data);
            var notificationBodyBag = notificationBodyBuilder.Build();
            int messageSerialNumber = GetOrderedMessageSerialNumber();
            AsyncData notification = AsyncData.Create(notificationBodyBag, InteractionObjectType.Notification);
            Message message = new Message(MessageType.Notification, notification,
                new OrderedMessageHeaderMetadata(messageSerialNumber));
            SendMessage(message);
        }

        protected override async Task<IPropertyBag> DispatchRequest(RequestType requestType, IPropertyBag bodyBag)
        {
            if (requestType == RequestType.CommandRequest)
            {
                return await HandleCommand(bodyBag);
            }

            return await HandleCustomRequest(requestType, bodyBag);
        }

        /// <summary>
        /// Default for request types a subclass does not handle: the reply is an empty result with
        /// RequestTypeNotSupported.
        /// </summary>
        protected virtual Task<AsyncData> HandleCustomRequest(RequestType requestType, IPropertyBag bodyBag)
        {
            return Task.FromResult(AsyncData.Create(null, ResultCode.RequestTypeNotSupported));
        }

        #endregion

        #endregion

        #region Private Methods

        #region Methods

        /// <summary>
        /// Returns a null result when the manager handles the command without throwing. A
        /// CommandException becomes its own data and result code, and any other exception becomes
        /// UnknownError.
        /// </summary>
        protected virtual Task<AsyncData> DispatchCommand(Command command)
        {
            AsyncData commandResult = null;

            // Stamps the command data with this client's id before the manager sees it.
            command.Data.SetValue("AgentId", ClientId);

            try
            {
                _commandManager.HandleCommand(command);
            }
            catch (CommandException commandException)
            {
                commandResult = AsyncData.Create(commandException.Data, commandException.ResultCode);
            }
            catch (Exception)
            {
                commandResult = AsyncData.Create(null, ResultCode.UnknownError);
            }


            return Task.FromResult(commandResult);
        }

        private async Task<IPropertyBag> HandleCommand(IPropertyBag bodyBag)
        {
            AsyncData asyncData = null;


            try
            {
                // Parsing the body into a Command happens inside the try, so a malformed body is
                // logged and answered with UnknownError instead of failing the request.
                Command command = Command.Create(bodyBag);
                asyncData = await DispatchCommand(command);
            }
            catch (Exception e)
            {
                this.LogWarning("Failed to dispatch command", e);
                asyncData = AsyncData.Create(null, ResultCode.UnknownError);
            }

            // A null result is a command the manager handled without throwing: answered with Ok.
            if (asyncData == null)
            {
                asyncData = AsyncData.Create(null, ResultCode.Ok);
            }

            return asyncData;
        }


        #endregion

        #endregion
    }
}
