/*
 * Adapts native service-channel data to the managed ServiceChannelDataCallback. It copies the
 * native payload into a managed array and forwards the command, bytes and size as ints.
 */
using System.Runtime.InteropServices;

namespace Tobii.Gaze.Core.Internal
{
    internal sealed class ServiceChannelDataCallbackWrapper
    {
        private readonly ServiceChannelDataCallback _serviceChannelDataCallback;

        public ServiceChannelDataCallbackWrapper(ServiceChannelDataCallback serviceChannelDataCallback)
        {
            _serviceChannelDataCallback = serviceChannelDataCallback;
            Callback = OnRequest;
        }

        public InternalServiceChannelDataCallback Callback { get; private set; }

        private void OnRequest(uint command, System.IntPtr data, uint size, System.IntPtr userData)
        {
            // Exactly size bytes are copied from the native pointer. For example, a size of 16
            // yields a 16-byte array, and the same 16 is passed on as the length argument.
            var fixedSize = size;
            var managedData = new byte[fixedSize];
            Marshal.Copy(data, managedData, 0, managedData.Length);

            _serviceChannelDataCallback((int)command, managedData, (int)size);
        }
    }
}
