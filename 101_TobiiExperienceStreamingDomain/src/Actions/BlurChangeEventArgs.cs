/*
 * Immutable event payload saying whether the screen is now blurred, plus a session duration, both
 * fixed at construction.
 */
using System;

namespace Tobii.Experience.Streaming.Domain.Actions
{
    public sealed class BlurChangeEventArgs : EventArgs
    {
        public BlurChangeEventArgs(bool isBlurred, TimeSpan duration)
        {
            IsCurrentlyBlurred = isBlurred;
            SessionDuration = duration;
        }

        public bool IsCurrentlyBlurred { get; }
        public TimeSpan SessionDuration { get; }
    }
}
