/*
 * A device raw stream of DisplayArea values, built from a subscriber and an initial availability,
 * with hydration switched on as for ambient light level.
 */
using Tobii.Experience.Streaming.Domain.Device;
using Tobii.Tech.NETCommon.Mathematics;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.DisplayArea
{
    #region ClassDeclaration
    internal class DisplayAreaStream : DeviceRawStream<DisplayArea>
    #endregion
    {
        #region Constants

        private const bool EnableHydration = true;

        #endregion
        
        #region Constructors
        public DisplayAreaStream(ISubscriber<DisplayArea> subscriber, bool isAvailable) : base(subscriber, EnableHydration, isAvailable) {}
        #endregion
    }
}
