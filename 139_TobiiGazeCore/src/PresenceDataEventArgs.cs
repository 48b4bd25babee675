using System;

namespace Tobii.Gaze.Core
{
    /// <summary>
    /// Provides data for an event that delivers presence data.
    /// </summary>
    public sealed class PresenceDataEventArgs : EventArgs
    {
        public PresenceDataEventArgs(PresenceData presenceData)
        {
            // The setter is private, so the data is fixed once the event is raised.
            PresenceData = presenceData;
        }

        /// <summary>
        /// The presence data.
        /// </summary>
        public PresenceData PresenceData { get; private set; }
    }
}
