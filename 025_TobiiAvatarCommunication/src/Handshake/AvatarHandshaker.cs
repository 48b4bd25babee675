/*
 * Runs a two-message handshake over a pair of command queues. The server enqueues HostHello on its
 * output and waits for Ack on its input, and the client does the reverse. Both the enqueue lock
 * and the wait use the same timeout.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Tobii.AvatarCommunication.Utilities;
using Tobii.AvatarCommunication.Commands;
using Tobii.AvatarCommunication.CommunicationApis;

namespace Tobii.AvatarCommunication.Handshake
{
    public class AvatarHandshaker
    {
        private readonly TimeSpan _checkInterval;

        public AvatarHandshaker(TimeSpan checkInterval)
        {
            _checkInterval = checkInterval;
        }

        public async Task<bool> HandshakeAsServer(ICommandQueue input, ICommandQueue output, TimeSpan timeout)
        {
            if (!output.Enqueue(new Command(CommandIndex.HostHello), timeout))
                return false;
            // Commands other than Ack that arrive meanwhile are dequeued and dropped by
            // WaitForResponse.
            return await input.WaitForResponse(CommandIndex.Ack, timeout, _checkInterval);
        }

        public async Task<bool> HandshakeAsClient(ICommandQueue input, ICommandQueue output, TimeSpan timeout)
        {
            if (!await input.WaitForResponse(CommandIndex.HostHello, timeout, _checkInterval))
                return false;
            return output.Enqueue(new Command(CommandIndex.Ack), timeout);
        }

    }
}
