/*
 * Event arguments carrying a GenericPresence status along with a flag telling whether it
 * ComesFromHid.
 */
using System;
using Tobii.EyeX.Interaction.Core.Presence;

namespace Tobii.EyeX.Interaction.Foundation.Streams
{
    public class AggregatedPresenceWithSourceEventArgs : EventArgs
    {
        public GenericPresence.GenericPresenceStatus AggregatedPresence { get; set; }
        public bool ComesFromHid { get; set; }
    }
}
