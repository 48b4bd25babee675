/*
 * Registers each internal agent with the broker, then starts it. A failure is logged and the loop
 * goes on, and an agent whose Start throws stays registered.
 */
using System;
using System.Collections.Generic;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Brokering.Agents
{
	public sealed class InternalAgentManager
	{
		private readonly ClientAgentBroker _broker;

		public InternalAgentManager(ClientAgentBroker broker, IEnumerable<Server.Common.IInternalAgent> internalAgents)
		{
			_broker = broker;

			foreach (var internalAgent in internalAgents)
			{
				try
				{
					_broker.AddAgent(internalAgent.Name, internalAgent);
					internalAgent.Start();
				}
				catch (Exception exception)
				{
					this.LogError($"Failed to start internal agent: {internalAgent.Name}", exception);
				}
			}
		}
	}
}
