using System;

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Interface for state messengers
    /// </summary>
    public interface IStateMessenger
    {
        /// <summary>
        /// Event that triggers when an observed stated is changed.
        /// </summary>
        event EventHandler<StateChangedEventArgs> ObservedStateChanged;
    }
}
