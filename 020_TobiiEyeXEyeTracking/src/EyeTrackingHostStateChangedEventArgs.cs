/*
 * Event data carrying the single state that a host has changed to.
 */
using System;

namespace Tobii.EyeX.EyeTracking
{
    public sealed class EyeTrackingHostStateChangedEventArgs : EventArgs
    {
        public EyeTrackingHostStateChangedEventArgs(EyeTrackingHostState state)
        {
            this.State = state;
        }

        public EyeTrackingHostState State { get; private set; }
    }
}
