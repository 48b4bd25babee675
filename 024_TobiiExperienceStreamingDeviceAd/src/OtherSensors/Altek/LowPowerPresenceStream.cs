/*
 * Reduces each FaceInfo sample to a presence status: Inside when at least one face is reported and
 * Outside otherwise, stamped with the current UTC time.
 */
using System;
using Tobii.Experience.Streaming.Domain;
using Tobii.Experience.Streaming.Domain.Streams;
using Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;

namespace Tobii.Experience.Streaming.DeviceAdapter.OtherSensors.Altek
{
    internal class LowPowerPresenceStream : TransformAvailabilityStream<FaceInfo, LowPowerPresenceData>
    {
        public LowPowerPresenceStream(IAvailabilityStream<FaceInfo> source) : base(source, Transform)
        {
        }

        private static LowPowerPresenceData Transform(FaceInfo faceInfo)
        {
            var presence = faceInfo.Total_Faces > 0 ? GenericStatus.Inside : GenericStatus.Outside;
            // The timestamp is the transform time in DateTime ticks (100-nanosecond units), not a
            // time carried by the sensor sample.
            var now = DateTime.UtcNow;
            var timestamp = new Timestamp
            {
                Value = now.Ticks
            };
            return new LowPowerPresenceData
            {
                GenericStatus = presence,
                Timestamp = timestamp
            };
        }
    }
}
