/*
 * Carries the payload of DeviceAvailabilityChanged: the tracker components that are currently
 * usable and the URI of the last connected tracker. Both are stored as given and are read-only
 * from outside.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.EyeTracking.StateComponents;

namespace Tobii.EyeX.EyeTracking.DevicesCommunication
{
    public class DeviceChangeEventArgs : EventArgs
    {
        public DeviceChangeEventArgs(IEnumerable<ITrackerComponent> trackerComponents,
            Uri lastConnectedTrackerUri)
        {
            TrackerComponents = trackerComponents;
            LastConnectedTrackerUri = lastConnectedTrackerUri;
        }

        public IEnumerable<ITrackerComponent> TrackerComponents { get; private set; }
        public Uri LastConnectedTrackerUri { get; private set; }
    }
}
