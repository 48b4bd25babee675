/*
 * Exposes a running flag plus an event raised when that flag changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Core
{
    public interface IKnowIfRunning
    {
        event EventHandler IsRunningChanged;
        bool IsRunning { get; }
    }
}
