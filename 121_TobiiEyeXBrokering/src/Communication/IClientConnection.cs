/*
 * Contract for one client connection tied to an agent id: initialize it, send streams, and raise
 * events for received messages and closure.
 */
using System;
using System.IO;
using Tobii.EyeX.Brokering.MessageModel;

namespace Tobii.EyeX.Brokering.Communication
{
	public interface IClientConnection : IDisposable
	{
		string AgentId { get; }
		void Initialize();
		void Close();
		void SendData(Stream data);
		event EventHandler<MessageReceivedEventArgs<Stream>> MessageReceived;
		event EventHandler Closed;
	}
}
