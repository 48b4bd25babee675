/*
 * Carries the Client that a connector has just connected to ClientConnected subscribers.
 */
using System;

namespace Tobii.EyeX.Brokering.Communication
{
    public class ClientConnectionEventArgs : EventArgs
    {
        internal ClientConnectionEventArgs(Client client)
        {
            Client = client;
        }

        public Client Client { get; private set; }
    }
}
