/*
 * Starts accepting client connections and raises events as clients connect and disconnect.
 */
using System;
using Tobii.EyeX.Brokering.Communication;

namespace Tobii.EyeX.Brokering
{
	public interface IClientManager
	{
		event EventHandler<ClientConnectionEventArgs> ClientConnected;
		event EventHandler<ClientConnectionEventArgs> ClientDisconnected;
		void StartAcceptConnections();
	}
}
