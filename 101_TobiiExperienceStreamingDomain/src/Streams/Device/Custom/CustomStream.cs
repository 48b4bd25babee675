/*
 * A device raw stream that passes byte arrays from its subscriber with hydration turned off; this
 * type does not interpret the bytes.
 */
using Tobii.Experience.Streaming.Domain.Device;

namespace Tobii.Experience.Streaming.Domain.Streams.Device.Custom
{
    #region ClassDeclaration
    internal class CustomStream : DeviceRawStream<byte[]>
    #endregion
    {
        #region Constants
        private const bool EnableHydration = false;
        #endregion
        #region Constructors
        public CustomStream(ISubscriber<byte[]> subscriber, bool isAvailable) : base(subscriber, EnableHydration, isAvailable){}
        #endregion
    }
}
