using System;
using System.Threading;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.MessageModel;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.Tech.NETCommon.Timing;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Brokering.Agents
{
    /// <summary>
    /// Agent that is a pair for EyeX client agent.
    /// </summary>
    public class ClientAgent : ClientAgentBase
    {
        private int _querySerialNumber;

        /// <summary>
        /// Initializes an instance of <see cref="ClientAgent"/>.
        /// </summary>
        /// <param name="connection">Client connection.</param>
        /// <param name="serializer">Serializer for messages.</param>
        /// <param name="commandManager">Command manager instance.</param>
        /// <param name="stateManager">State manager instance.</param>
        /// <param name="timestamper">Timestamper instance.</param>
        /// <param name="defaultSpaceChanger">The default space changing implementation.</param>
        public ClientAgent(
            IClientConnection connection,
            IMessageSerializer serializer,
            ICommandManager commandManager,
            IStateManager stateManager,
            ITimestamper timestamper,
            ISpaceChanger defaultSpaceChanger) 
            : base(connection, serializer, commandManager, stateManager, timestamper, defaultSpaceChanger)
        {
        }

        /// <summary>
        /// Process the query.
        /// </summary>
        /// <param name="query">The <see cref="IQuery"/> that is processed.</param>
        protected override void HandleQueryCore(IQuery query)
        {
            // Ordered messages (e.g. Query) should be marked with a serial number so the client can
            // tell when it receives them out of order.
            int serialNumber = Interlocked.Increment(ref _querySerialNumber);

            var asyncData = AsyncData.Create(query, InteractionObjectType.Query, null);
            var msg = new Message(MessageType.QueryMessageCreate, query.ProcessId, asyncData, new OrderedMessageHeaderMetadata(serialNumber));
            SendMessage(msg);
        }

        /// <summary>
        /// Dispatches event to client agent.
        /// </summary>
        /// <param name="clientId">Client id.</param>
        /// <param name="event">Interaction event..</param>
        protected override void HandleEventCore(string clientId, IInteractionEvent @event)
        {
            // Ordered messages (e.g. EventMessage) should be marked with a serial number so the client can
            // tell when it receives them out of order.
            int serialNumber = GetOrderedMessageSerialNumber();

            var asData = AsyncData.Create(@event, InteractionObjectType.Event, null);
            var msg = new Message(MessageType.EventMessage, asData, new OrderedMessageHeaderMetadata(serialNumber));
            SendMessage(msg);
        }

        /// <summary>
        /// Process the snapshot.
        /// </summary>
        /// <param name="snapshot">Snapshot that we process.</param>
        /// <returns><see cref="AsyncData"/> containing the result.</returns>
        protected override AsyncData HandleSnapshotCore(Foundation.Snapshot snapshot)
        {
            AsyncData responseData = null;
            try
            {
                OnInteractorsUpdated(snapshot);
                // An empty error message with SnapshotCommitted tells the client the snapshot was
                // accepted.
                responseData = AsyncData.Create(new PropertyBagBuilder { { "ErrorMessage", "" } }.Build(), ResultCode.SnapshotCommitted);
            }
            catch (InvalidSnapshotException e)
            {
                responseData = AsyncData.Create(new PropertyBagBuilder { { "ErrorMessage", e.Message } }.Build(), ResultCode.SnapshotInvalid);
                this.LogWarning("Invalid snapshot", e);
            }
            catch (Exception ex)
            {
                // Any failure, not only an invalid snapshot, is reported to the client as
                // SnapshotInvalid with the exception message.
                responseData = AsyncData.Create(new PropertyBagBuilder { { "ErrorMessage", ex.Message } }.Build(), ResultCode.SnapshotInvalid);
                this.LogWarning("Failed to dispatch snapshot", ex);
            }

            return responseData;
        }

        /// <summary>
        /// Called when connection is closed.
        /// </summary>
        protected override void OnConnectionClosed()
        {
            // Cleanup runs before the base handler so this agent's resources are released while
            // the base state still exists.
            _cleanupHelper.Cleanup();
            base.OnConnectionClosed();
        }
    }
}
