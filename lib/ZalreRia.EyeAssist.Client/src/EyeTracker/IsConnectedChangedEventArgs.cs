namespace ZalreRia.EyeAssist.Client.EyeTracker
{
    using System;

    /// <summary>
    /// Whether the eye tracker is now connected.
    /// </summary>
    public class IsConnectedChangedEventArgs : EventArgs
    {
        public IsConnectedChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; private set; }
    }
}
