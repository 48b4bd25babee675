/*
 * Camera actions plus an availability flag and an event that carries the new value.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.CommandInterfaces.CameraSelection
{
    public interface ICameraSelectionHandler : ICameraSelectionActions
    {
        bool Available { get; }
        event EventHandler<bool> AvailableChanged;
    }
}
