/*
 * Exposes a Connected flag and raises an event when it changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Core.EngineStates
{
    public interface IConnectionStateProvider
    {
        event EventHandler ConnectionStateChanged;
        bool Connected { get;  }
    }
}
