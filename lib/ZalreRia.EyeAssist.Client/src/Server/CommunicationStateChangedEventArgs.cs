namespace ZalreRia.EyeAssist.Client.Server
{
    using System;

    public class CommunicationStateChangedEventArgs : EventArgs
    {
        public CommunicationStateChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; private set; }
    }
}
