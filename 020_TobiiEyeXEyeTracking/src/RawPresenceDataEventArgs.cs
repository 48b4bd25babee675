/*
 * Wraps one RawPresenceData sample as the event data for the raw presence event.
 */
using System;

namespace Tobii.EyeX.EyeTracking
{
    public sealed class RawPresenceDataEventArgs : EventArgs
    {
        public RawPresenceDataEventArgs(RawPresenceData rawPresenceData)
        {
            RawPresenceData = rawPresenceData;
        }

        public RawPresenceData RawPresenceData { get; private set; }
    }
}
