/*
 * Camera wrapper contract: start and free the native layer, list and select devices, push YUV
 * frame buffers, and add or remove virtual cameras.
 */
using System;

namespace VCamInterfaceWrapper
{
    public interface IVCamInterface
    {
        bool Init();
        void Free();
        DeviceInfo[] GetDevices();
        bool SelectDevice(string path, Guid propGuid);
        void DestroyDevice();
        bool SetYUVBuffer(IntPtr data, int length);
        bool CreateVirtualCamera(int index);
        bool RemoveVirtualCamera(int index);
    }
}
