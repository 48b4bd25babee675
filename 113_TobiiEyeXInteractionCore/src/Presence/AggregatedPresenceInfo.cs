/*
 * A mutable value type that combines a presence status, an error flag and the set of provider
 * types that contributed.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Core.Presence
{
    public struct AggregatedPresenceInfo
    {
        public GenericPresenceInfo.PresenceStatus Status { get; set; }

        public bool Error { get; set; }

        public HashSet<PresenceProviderType> Senders { get; set; }
    }
}
