using System;
using Tobii.AvatarCommunication.Commands;

namespace Tobii.AvatarCommunication.CommunicationApis
{
    public interface ICommandQueue : IDisposable
    {
        bool Enqueue(Command command, TimeSpan timeout);

        /// <summary>
        /// Returns null when the queue is empty or the lock timed out.
        /// </summary>
        Command Dequeue(TimeSpan timeout);
    }
}
