/*
 * Accepts incoming client connections and raises ClientConnected for each one.
 */
using System;

namespace Tobii.EyeX.Brokering.Communication
{
	public interface IClientConnector
	{
		void StartAcceptingConnections();
		event EventHandler<ClientConnectionEventArgs> ClientConnected;
	}
}
