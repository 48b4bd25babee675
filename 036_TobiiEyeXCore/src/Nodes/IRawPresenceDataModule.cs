/*
 * Source of raw presence data, delivered as RawPresenceDataEventArgs events.
 */
using System;
using Tobii.EyeX.EyeTracking;

namespace Tobii.EyeX.Core.Nodes
{
    public interface IRawPresenceDataModule
    {
        event EventHandler<RawPresenceDataEventArgs> RawPresenceData;
    }
}
