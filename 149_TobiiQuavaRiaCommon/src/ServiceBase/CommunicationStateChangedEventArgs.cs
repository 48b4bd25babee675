using System;
using System.ServiceModel;

namespace Tobii.QuavaRia.Common.ServiceBase
{
    /// <summary>
    /// Event arguments for ClientBase.StateChanged.
    /// </summary>
    public sealed class CommunicationStateChangedEventArgs : EventArgs
    {
        public CommunicationStateChangedEventArgs(CommunicationState state)
        {
            State = state;
        }

        public CommunicationState State { get; private set; }
    }
}
