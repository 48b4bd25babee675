/*
 * Implements the camera contract by forwarding each call to the native bindings and turning their
 * integer status codes into booleans.
 */
using System;
using System.Text;

namespace VCamInterfaceWrapper
{
    public class VCamInterface : IVCamInterface
    {
        public bool Init()
        {
            return Native.Init() != 0;
        }

        public void Free()
        {
            Native.Free();
        }

        public DeviceInfo[] GetDevices()
        {
            // A native count of 3 yields paths for indices 0, 1 and 2, and a count of 0 gives an
            // empty array.
            int n = Native.GetNumDevices();
            DeviceInfo[] devices = new DeviceInfo[n];

            for(int i = 0; i < n; i++)
            {
                devices[i] = new DeviceInfo(Native.GetDevicePath(i));
            }

            return devices;
        }

        public void DestroyDevice()
        {
            Native.DestroyDevice();
        }

        public bool SelectDevice(string deviceName, Guid propGuid)
        {
            // The "D" format gives 36 characters of hyphen-separated hex with no braces.
            return Native.SetDevice(deviceName, new StringBuilder(propGuid.ToString("D")));
        }

        public bool SetYUVBuffer(IntPtr data, int length)
        {
            // Here only a positive result means success, while Init and the camera calls accept
            // any non-zero result.
            return Native.SetYUVBuffer(data, length) > 0;
        }

        public bool CreateVirtualCamera(int index)
        {
            return Native.CreateVirtualCamera(index) != 0;
        }

        public bool RemoveVirtualCamera(int index)
        {
            return Native.RemoveVirtualCamera(index) != 0;
        }
    }
}
