/*
 * Contract for picking one tracker from those available, given the last connected tracker's URI.
 */
namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    using System;
    using System.Collections.Generic;

    using EyeTracking.StateComponents;

    public interface ISingleDeviceSelector
    {
        ITrackerComponent SelectDevice(IEnumerable<ITrackerComponent> availableTrackers, Uri lastConnectedTrackerUri);
    }
}
