/*
 * Reports a stream type's CapabilityState and raises CapabilityChanged with the new state.
 */
using System;

namespace Tobii.Tech.NETCommon.TrackingDevice.API
{

    public interface IStreamCapability
    {
        event EventHandler<CapabilityState> CapabilityChanged;
        StreamType StreamType { get; }
        CapabilityState State { get; }
    }
}
