using System;
using Tobii.EyeX.Interaction.Core.Presence;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    /// <summary>
    /// Receives each change of the aggregated presence.
    /// </summary>
    public delegate void AggregatedPresenceCallback(AggregatedPresenceInfo aggregatedPresenceInfo);

    /// <summary>
    /// Merges the readings of several presence providers into one presence, reported through the
    /// callback it was created with.
    /// </summary>
    public interface IPresenceAggregator : IDisposable
    {
        void Start();

        void Stop();

        /// <summary>
        /// Whether the HID provider, if any, has seen recent user input.
        /// </summary>
        bool IsUserActive();
    }
}
