using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.Device.Presence;
using Tobii.Experience.Streaming.Domain.Streams.Device.UserPresence;
using Tobii.Experience.Streaming.Domain.Streams.Device.LowPowerPresence;

namespace Tobii.Experience.Streaming.Domain.Streams.AggregatedPresence
{
    /// <summary>
    /// This stream does proxying for presence messages
    ///- Low power presence is the first priority.
    ///- Full power presence is the second priority.
    ///- Full power user presence is the third priority.
    /// </summary>
    internal class PresenceProxyStream : AvailabilityProxyStream<IGenericPresenceData>
    {
        /// <summary>
        /// Order sets priority: full power presence comes before user presence.
        /// </summary>
        public PresenceProxyStream(IAvailabilityStream<PresenceData> presenceStream, IAvailabilityStream<UserPresenceData> userPresenceStream, IExecutor executor, IExecutor availabilityExecutor) : base(new IAvailabilityStream<IGenericPresenceData>[] { presenceStream, userPresenceStream }, executor, availabilityExecutor)
        {
        }
    }

    /// <summary>
    /// Low power presence is added ahead of both full power sources as the first priority.
    /// </summary>
    internal class PresenceProxyStreamWithLowPower : AvailabilityProxyStream<IGenericPresenceData>
    {
        public PresenceProxyStreamWithLowPower(
            IAvailabilityStream<PresenceData> presenceStream,
            IAvailabilityStream<UserPresenceData> userPresenceStream,
            IAvailabilityStream<LowPowerPresenceData> lowPowerStream,
            IExecutor executor, IExecutor availabilityExecutor)
            : base(new IAvailabilityStream<IGenericPresenceData>[] { lowPowerStream, presenceStream, userPresenceStream },
                executor, availabilityExecutor)
        {
        }
    }
}
