/*
 * Proxies ambient light level data over two availability streams, passing the primary stream and
 * then the secondary one to the base class, along with one executor for data and another for
 * availability.
 */
using Tobii.Experience.Streaming.Domain.Messaging.Execution;
using Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel;

namespace Tobii.Experience.Streaming.Domain.Streams.AmbientLightLevel
{
    #region ClassDeclaration
    internal class AmbientLightLevelProxyStream : AvailabilityProxyStream<AmbientLightLevelData>
    #endregion
    {
        #region Constructors
        public AmbientLightLevelProxyStream(IAvailabilityStream<AmbientLightLevelData> primaryStream, IAvailabilityStream<AmbientLightLevelData> secondaryStream, IExecutor executor, IExecutor availabilityExecutor) : base(new []{primaryStream, secondaryStream}, executor, availabilityExecutor) { }
        #endregion
    }
}
