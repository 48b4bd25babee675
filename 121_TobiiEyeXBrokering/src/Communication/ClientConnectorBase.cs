/*
 * Base for connectors that accept incoming client connections. It keeps the command and state
 * managers for subclasses to hand to the clients they build. Subclasses call OnClientConnected to
 * raise ClientConnected with each new client.
 */
using System;
using Tobii.EyeX.Common;
using Tobii.EyeX.Framework;
using Tobii.EyeX.Framework.States;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Brokering.Communication
{
    public abstract class ClientConnectorBase : DisposableObservableBase, IClientConnector
    {
        protected ClientConnectorBase(ICommandManager commandManager, IStateManager stateManager)
        {
            CommandManager = commandManager;
            StateManager = stateManager;
        }

        protected ICommandManager CommandManager { get; private set; }

        protected IStateManager StateManager { get; private set; }

        public abstract void StartAcceptingConnections();

        public event EventHandler<ClientConnectionEventArgs> ClientConnected;

        protected virtual void OnClientConnected(Client client)
        {
            ClientConnected.Raise(this, new ClientConnectionEventArgs(client));
        }
    }
}
