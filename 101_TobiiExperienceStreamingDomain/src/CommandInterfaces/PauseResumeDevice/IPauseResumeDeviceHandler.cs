/*
 * Pause and resume commands plus an availability flag and its change event.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.PauseResumeDevice
{
    public interface IPauseResumeDeviceHandler : IPauseResumeActions
    {
        bool Available { get; }

        event EventHandler<bool> AvailableChanged;
    }
}
