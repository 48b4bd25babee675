using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.Experience.Logging.Abstractions;
using Tobii.EyeX.Brokering.Communication;
using Tobii.EyeX.Brokering.Communication.WebSockets;
using Tobii.EyeX.Brokering.MessageModel;
using Tobii.EyeX.Brokering.Serializers;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Ioc;
using Tobii.EyeX.Common.Licensing;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Foundation;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Server.Common;
using Tobii.Interaction.Framework;
using Tobii.Tech.NETCommon.Timing;

namespace Tobii.EyeX.Brokering.Agents.Web
{
    /// <summary>
    /// Agent for one browser bridge and the pages behind it. Each page connects as a slave held here: the slaves'
    /// snapshots reach the engine under this agent's id, queries for the browser go to the visible slaves, and
    /// events go to the slave that owns the interactor.
    /// </summary>
    public class MasterWebClientAgent : ClientAgent
    {
        private readonly SlaveWebClientAgentRepository _slaves;
        private readonly IWebBrowserProcessManager _browserProcessManager = new WebBrowserProcessManager();
        private readonly HashSet<string> _queryHandlerProcessIds = new HashSet<string>();
        private readonly ITimestamper _timestamper;

        public MasterWebClientAgent(IClientConnection connection, IMessageSerializer serializer, ICommandManager commandManager, IStateManager stateManager, ITimestamper timestamper, ISpaceChanger defaultSpaceChanger = null)
            : base(connection, serializer, commandManager, stateManager, timestamper, defaultSpaceChanger)
        {
            _timestamper = timestamper;
            _slaves = new SlaveWebClientAgentRepository(this);
        }

        protected bool DeveloperModeIsEnabled { get; set; }

        /// <summary>
        /// Admits a slave whose page the connector has already checked (licence and origin) when the user's
        /// standing for the page allows it.
        /// </summary>
        public Task<bool> AuthenticateConnection(WebSocketClientConnection connection, string token)
        {
            var authentication = CheckUserAuthenticationStatus(connection.Origin, token);
            switch (authentication.Status)
            {
                case AuthenticationStatus.IsAuthenticated:
                    return Task.FromResult(true);
                case AuthenticationStatus.CanBeAuthenticated:
                    return Task.FromResult(CanBeAuthenticated(connection.Origin, token));
                default:
                    return Task.FromResult(false);
            }
        }

        public bool AddSlaveConnection(WebSocketClientConnection connection, string token, WebLicense license)
        {
            if (!TryCreateSlave(out var slave, connection, token))
            {
                return false;
            }

            slave.QueryHandlerRequested += SlaveOnQueryHandlerRequested;
            slave.ConnectionClosed += SlaveOnConnectionClosed;
            _slaves.AddAgent(slave.ClientId, slave);
            slave.InitializeConnection();
            this.LogInfo($"Web slave {slave.ClientId} of {license.AppName} ({license.KeyId}) from {connection.Origin.Host} joined");
            SendWebMessage(WebMessageType.SlaveConnected, slave.ClientId);
            return true;
        }

        public void HandleSlaveSnapshot(SlaveWebClientAgent slave, ISnapshot snapshot)
        {
            // The slave's ids already carry its own prefix; this agent's id goes in front so the broker finds it.
            ClientPrefixHelper.AddPrefixToInteractors(snapshot, ClientId);
            ClientPrefixHelper.AddPrefixToWindowIds(snapshot, ClientId);
            OnInteractorsUpdated(snapshot);
        }

        protected virtual bool CanBeAuthenticated(Uri origin, string token)
        {
            return false;
        }

        protected virtual Authentication CheckUserAuthenticationStatus(Uri origin, string token)
        {
            return new Authentication(AuthenticationStatus.IsAuthenticated, false, string.Empty);
        }

        protected virtual bool TryCreateSlave(out SlaveWebClientAgent slave, WebSocketClientConnection slaveConnection, string token)
        {
            slave = null;
            if (!IsValidSlaveId(slaveConnection.AgentId))
            {
                return false;
            }

            var serializer = new JsonMessageSerializer(Composition.ResolveInstance<IInstrumentation>());
            slave = new SlaveWebClientAgent(slaveConnection, serializer, CommandManager, StateManager, _timestamper, DefaultSpaceChanger);
            return true;
        }

        protected virtual bool IsValidSlaveId(string slaveId)
        {
            return true;
        }

        // Queries and slave events are converted by the slave that gets them.
        protected override void ConvertToClientCoordinates(IQuery query)
        {
        }

        protected override void ConvertToClientCoordinates(IInteractionEvent @event)
        {
            if (FindSlave(ClientPrefixHelper.RemovePrefix(@event.InteractorId)) == null)
            {
                base.ConvertToClientCoordinates(@event);
            }
        }

        protected override void HandleQueryCore(IQuery query)
        {
            foreach (var slave in _slaves.Agents.Where(agent => agent.IsActive))
            {
                // Each slave converts its query in place, so each gets a copy.
                slave.HandleQuery(Query.Create(query.Bounds.ToRectangleNoTypeCheck(), query.ProcessId, query.WindowIds.ToList()));
            }
        }

        protected override void HandleEventCore(string clientId, IInteractionEvent @event)
        {
            var slave = FindSlave(@event.InteractorId);
            if (slave != null)
            {
                slave.HandleEvent(@event);
            }
            else
            {
                base.HandleEventCore(clientId, @event);
            }
        }

        protected override void OnConnectionClosed()
        {
            _slaves.CloseAllSlaveConnections();
            base.OnConnectionClosed();
        }

        protected override void DisposeManagedResources()
        {
            _slaves.Dispose();
            base.DisposeManagedResources();
        }

        private SlaveWebClientAgent FindSlave(string interactorId)
        {
            var slaveId = ClientPrefixHelper.GetPrefix(interactorId);
            return slaveId != null && _slaves.TryGetAgent(out var slave, slaveId) ? slave : null;
        }

        /// <summary>
        /// A page that wants queries gets them for its browser's main processes, registered once per process.
        /// </summary>
        private void SlaveOnQueryHandlerRequested(object sender, string slaveId)
        {
            var slave = (SlaveWebClientAgent)sender;
            var processes = _browserProcessManager.GetMainProcessesForBrowser(_browserProcessManager.GetProcessByBrowserName(slave.BrowserName));
            foreach (var process in processes)
            {
                var processId = process.Id.ToString();
                lock (_queryHandlerProcessIds)
                {
                    if (!_queryHandlerProcessIds.Add(processId))
                    {
                        continue;
                    }
                }

                DispatchCommand(_browserProcessManager.CreateCommandForProcess(ClientId, CommandType.RegisterQueryHandler, processId)).Wait();
            }
        }

        private void SlaveOnConnectionClosed(object sender, EventArgs eventArgs)
        {
            var slave = (SlaveWebClientAgent)sender;
            slave.ConnectionClosed -= SlaveOnConnectionClosed;
            slave.QueryHandlerRequested -= SlaveOnQueryHandlerRequested;
            SendWebMessage(WebMessageType.SlaveDisconnected, slave.ClientId);
        }

        private void SendWebMessage(WebMessageType type, string slaveId)
        {
            try
            {
                SendMessage(new Message((MessageType)type, new PropertyBagBuilder { { "SlaveId", slaveId } }.Build()));
            }
            catch (Exception e)
            {
                this.LogWarning("Failed to tell the web master about its slave", e);
            }
        }
    }
}
