/*
 * Takes client connections from every supplied connector and registers each client by type. A
 * client that is an interaction agent goes to the agent broker, and a diagnostics client goes to
 * the diagnostics manager. Any earlier client stored under the same ClientId is removed and
 * disposed before the new one is registered and initialized. When a client's connection closes,
 * its registrations are removed and the returned client is disposed.
 */
namespace Tobii.EyeX.Brokering
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using Agents;
    using Communication;
    using Diagnostics;

    using Tobii.EyeX.Framework.States;
    using Common.Extensions;
    using Common;
    using Tobii.EyeX.Framework;
    using Tobii.Tech.NETCommon.ClrExtensions;

    using Experience.Logging.Abstractions;

    public class ClientManager : DisposableObservableBase, IClientManager
    {
        #region Private Members ###################################################################

        private readonly ClientAgentBroker _clientAgentBroker;
        private readonly DiagnosticsClientManager _diagnosticsClientManager;
        private readonly IEnumerable<IClientConnector> _connectors;

        #endregion

        #region Constructors, Initializers & Destructors ##########################################

        public ClientManager(ClientAgentBroker clientAgentBroker, DiagnosticsClientManager diagnosticsClientManager, IEnumerable<IClientConnector> connectors)
        {
            _clientAgentBroker = clientAgentBroker;
            _diagnosticsClientManager = diagnosticsClientManager;
            _connectors = connectors;
        }

        #endregion

        #region Public Methods & Events ###########################################################

        #region Events & Delegates

        public event EventHandler<ClientConnectionEventArgs> ClientConnected;
        public event EventHandler<ClientConnectionEventArgs> ClientDisconnected
        {
            add
            {
            }
            remove
            {
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// The handler is attached before the connector starts accepting, so the first connection
        /// is not missed.
        /// </summary>
        public void StartAcceptConnections()
        {
            _connectors.ForEach(clientConnector =>
            {
                clientConnector.ClientConnected += OnClientConnected;
                clientConnector.StartAcceptingConnections();
            });
        }

        #endregion

        #endregion


        #region Protected Methods

        #region Methods

        /// <summary>
        /// Only detaches from the connectors; registered clients are not disposed here.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            _connectors.ForEach(clientConnector =>
            {
                clientConnector.ClientConnected -= OnClientConnected;
            });

            base.DisposeManagedResources();
        }

        #endregion

        #endregion


        #region Private Methods

        #region Methods

        private void OnClientConnected(object sender, ClientConnectionEventArgs args)
        {
            var client = args.Client;
            try
            {
                this.LogInfo("Client agent requesting connection: " + client.ClientId);

                // Subscribed before anything else, so a close during registration or
                // initialization still triggers removal.
                client.ConnectionClosed += ClientOnConnectionClosed;

                // Removes and disposes whatever is stored under this ClientId, so a new client
                // with the same id replaces the old one.
                RemoveAndDisposeOldClient(client);

                client.As<IInteractionAgent>(agent =>
                {
                    _clientAgentBroker.AddAgent(client.ClientId, agent);
                });
                
                client.As<DiagnosticsClient>(diagnosticsClient => { _diagnosticsClientManager.AddClient(diagnosticsClient); });

                client.InitializeConnection();

                ClientConnected.Raise(this, args);
            }
            catch (Exception e)
            {
                this.LogWarning("Error while establishing connection to client " + client.ClientId, e);
                // Undoes any registration made before the failure by removing what is stored under
                // the client's id.
                RemoveAndDisposeOldClient(client);
            }
        }

        private void ClientOnConnectionClosed(object sender, EventArgs args)
        {
            // The sender is the closing client itself, because ClientBase raises ConnectionClosed
            // with this.
            var client = (Client)sender;
            RemoveAndDisposeOldClient(client);
        }

        private void RemoveAndDisposeOldClient(Client client)
        {
            // Try remove agent
            Client oldClient = null;
            // Each removal runs only when the client has that type. oldClient stays null when the
            // client is neither kind.
            client.As<IInteractionAgent>(agent => { oldClient = (Client)_clientAgentBroker.RemoveAgent(client.ClientId); });

            // Try remove statistic client
            client.As<DiagnosticsClient>(
                diagnosticsClient => { oldClient = _diagnosticsClientManager.RemoveClient(diagnosticsClient.ClientId); });

            oldClient?.Dispose();
        }

        #endregion

        #endregion
    }
}
