/*
 * A device raw stream of ambient light level samples, built from a subscriber and an initial
 * availability, with hydration switched on through EnableHydration.
 */
using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.AmbientLightLevel
{
    #region ClassDeclaration
    internal class AmbientLightLevelStream : DeviceRawStream<AmbientLightLevelData>
    #endregion
    {
        #region Constants
        private const bool EnableHydration = true;
        #endregion
        #region Constructors
        public AmbientLightLevelStream(ISubscriber<AmbientLightLevelData> subscriber, bool isAvailable) : base(subscriber, EnableHydration, isAvailable) {}
        #endregion
    }
}
