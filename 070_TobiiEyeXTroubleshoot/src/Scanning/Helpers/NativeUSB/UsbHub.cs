using System;
using System.Runtime.InteropServices;
using Tobii.EyeX.Troubleshoot.NativeWinApi;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers.NativeUSB
{
    /// <summary>
    /// A USB hub (a controller's root hub or one on a port): its ports are read from the hub at devicePath and
    /// each becomes a child device.
    /// </summary>
    public class UsbHub : Device
    {
        public UsbHub(Device parent, WinApi.USB_DEVICE_DESCRIPTOR deviceDescriptor, string devicePath)
            : base(parent, deviceDescriptor, 0, devicePath)
        {
            var hub = WinApi.CreateFile(devicePath, WinApi.GENERIC_WRITE, WinApi.FILE_SHARE_WRITE, IntPtr.Zero, WinApi.OPEN_EXISTING, 0, IntPtr.Zero);
            if (hub.ToInt32() == WinApi.INVALID_HANDLE_VALUE)
            {
                throw new Exception($"Could not open USB hub {devicePath}");
            }

            int ports;
            var size = Marshal.SizeOf(typeof(WinApi.USB_NODE_INFORMATION));
            var buffer = Marshal.AllocHGlobal(size);
            try
            {
                if (!WinApi.DeviceIoControl(hub, WinApi.IOCTL_USB_GET_NODE_INFORMATION, buffer, size, buffer, size, out _, IntPtr.Zero))
                {
                    throw new Exception($"Could not read the ports of USB hub {devicePath}");
                }
                ports = ((WinApi.USB_NODE_INFORMATION)Marshal.PtrToStructure(buffer, typeof(WinApi.USB_NODE_INFORMATION))).bNumberOfPorts;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
                WinApi.CloseHandle(hub);
            }

            // Ports are numbered from 1.
            for (var port = 1; port <= ports; port++)
            {
                var device = DeviceFactory.GetDevice(this, port, devicePath);
                if (device != null)
                {
                    Devices.Add(device);
                }
            }
        }

        protected override string GetAsText()
        {
            return AdapterNumber > 0 ? $"[Port{AdapterNumber}] USB Hub" : "Root Hub";
        }
    }
}
