/*
 * Immutable event data for BlurChanged: whether the screens are now blurred, and the TimeSpan the
 * session tracker returned at that change.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.Presence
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
