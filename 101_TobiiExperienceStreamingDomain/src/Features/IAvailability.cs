/*
 * Availability flag plus an event that carries the new value when it changes.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Features
{
    public interface IAvailability
    {
        bool Available { get; }
        event EventHandler<bool> AvailabilityChanged;
    }
}
