using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence
{
    /// <summary>
    /// Presence as reported by a low-power sensor beside the tracker; null status when unknown.
    /// </summary>
    public class LowPowerPresenceData : IGenericPresenceData
    {
        public Timestamp Timestamp { get; set; }
        public GenericStatus? GenericStatus { get; set; }

        public override string ToString() => $"LowPowerPresenceData{{GenericStatus: {GenericStatus}, Timestamp: {Timestamp?.Value}}}";
    }
}
