/*
 * Combines a low-power and a full-power multi-face stream into one availability-aware stream. It
 * passes both streams, low power first, to AvailabilityProxyStream with the message and
 * availability executors, and adds no logic of its own.
 */
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.Device.MultiFace;
namespace Tobii.Experience.Streaming.Domain.Streams.AggregatedMultiFace
{
    internal class MultiFaceProxyStream : AvailabilityProxyStream<MultiFaceData>
    {
        public MultiFaceProxyStream(IAvailabilityStream<MultiFaceData> lowPowerStream, IAvailabilityStream<MultiFaceData> fullPowerStream, IExecutor executor,
            IExecutor availabilityExecutor) :
                base(new IAvailabilityStream<MultiFaceData>[] { lowPowerStream, fullPowerStream }, executor,
            availabilityExecutor)
        {
        }
    }
}
