/*
 * Derives user presence from display attention: the status is Present when the attention screen is
 * the tracked screen and NotPresent otherwise.
 */
using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.DisplayAttention;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    internal class LowPowerUserPresenceStream : TransformAvailabilityStream<DisplayAttentionData, UserPresenceData>
    {
        public LowPowerUserPresenceStream(IAvailabilityStream<DisplayAttentionData> source) : base(source, Transform)
        {
        }

        private static UserPresenceData Transform(DisplayAttentionData displayAttentionData)
        {
            // The timestamp comes from DateTime.UtcNow ticks at transform time, so it reflects
            // when the message was mapped rather than when the display attention data was
            // produced.
            return new UserPresenceData
            {
                Status = displayAttentionData.AttentionScreenIsTrackedScreen
                    ? UserPresenceStatus.Present
                    : UserPresenceStatus.NotPresent,
                Timestamp = new Timestamp
                {
                    Value = System.DateTime.UtcNow.Ticks
                },
            };
        }
    }
}
