/*
 * Carries one aggregated presence sample: its timestamp, an optional generic status, and the set
 * of provider types behind it.
 */
using System.Collections.Generic;

namespace Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence
{
    #region ClassDeclaration
    public class AggregatedPresenceData : IGenericPresenceData
    #endregion
    {
        #region Properties        
        public Timestamp Timestamp { get; set; }
        public GenericStatus? GenericStatus { get; set; }
        public HashSet<PresenceProviderType> Providers { get; set; }
        #endregion
    }
}
