using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using Tobii.EyeX.Troubleshoot.NativeWinApi;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers.NativeUSB
{
    /// <summary>
    /// A node of the USB device tree (the computer, a controller, a hub or a device on a hub port). A device on a
    /// hub port reads its product name and configuration through the hub at devicePath.
    /// </summary>
    public abstract class Device
    {
        protected Device(Device parent, WinApi.USB_DEVICE_DESCRIPTOR deviceDescriptor)
            : this(parent, deviceDescriptor, 0, null)
        {
        }

        protected Device(Device parent, WinApi.USB_DEVICE_DESCRIPTOR deviceDescriptor, int adapterNumber, string devicePath)
        {
            Parent = parent;
            DeviceDescriptor = deviceDescriptor;
            AdapterNumber = adapterNumber;
            DevicePath = devicePath;
            Devices = new List<Device>();

            if (deviceDescriptor != null && devicePath != null)
            {
                ReadDescriptors();
            }
        }

        public Device Parent { get; }

        public List<Device> Devices { get; }

        public WinApi.USB_DEVICE_DESCRIPTOR DeviceDescriptor { get; }

        public WinApi.USB_NODE_CONNECTION_INFORMATION_EX NodeConnectionInfo { get; set; }

        public WinApi.USB_CONFIGURATION_DESCRIPTOR ConfigurationDescriptor { get; private set; }

        public int AdapterNumber { get; set; }

        public string DevicePath { get; protected set; }

        public string DeviceDescription { get; protected set; }

        public string DriverKey { get; protected set; }

        protected abstract string GetAsText();

        /// <summary>
        /// This node and those below it, one line each, indented by depth.
        /// </summary>
        public string PrintDevice()
        {
            var builder = new StringBuilder();
            Print(builder, 0);
            return builder.ToString();
        }

        private void Print(StringBuilder builder, int depth)
        {
            builder.Append(' ', depth * 4).AppendLine(GetAsText());
            foreach (var device in Devices)
            {
                device.Print(builder, depth + 1);
            }
        }

        private void ReadDescriptors()
        {
            var hub = WinApi.CreateFile(DevicePath, WinApi.GENERIC_WRITE, WinApi.FILE_SHARE_WRITE, IntPtr.Zero, WinApi.OPEN_EXISTING, 0, IntPtr.Zero);
            if (hub.ToInt32() == WinApi.INVALID_HANDLE_VALUE)
            {
                return;
            }

            try
            {
                var configuration = RequestDescriptor(hub, WinApi.USB_CONFIGURATION_DESCRIPTOR_TYPE, 0, 0);
                if (configuration != null && configuration.Length >= Marshal.SizeOf(typeof(WinApi.USB_CONFIGURATION_DESCRIPTOR)))
                {
                    var handle = GCHandle.Alloc(configuration, GCHandleType.Pinned);
                    ConfigurationDescriptor = (WinApi.USB_CONFIGURATION_DESCRIPTOR)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(WinApi.USB_CONFIGURATION_DESCRIPTOR));
                    handle.Free();
                }

                if (DeviceDescriptor.iProduct != 0)
                {
                    // String descriptors in US English: a length byte, a type byte, then UTF-16 text.
                    var product = RequestDescriptor(hub, WinApi.USB_STRING_DESCRIPTOR_TYPE, DeviceDescriptor.iProduct, 0x0409);
                    if (product != null && product.Length > 2)
                    {
                        DeviceDescription = Encoding.Unicode.GetString(product, 2, Math.Min(product[0], product.Length) - 2);
                    }
                }
            }
            finally
            {
                WinApi.CloseHandle(hub);
            }
        }

        private byte[] RequestDescriptor(IntPtr hub, byte descriptorType, byte index, short languageId)
        {
            const int descriptorSize = 255;
            var requestSize = Marshal.SizeOf(typeof(WinApi.USB_DESCRIPTOR_REQUEST));
            var buffer = Marshal.AllocHGlobal(requestSize + descriptorSize);
            try
            {
                var request = new WinApi.USB_DESCRIPTOR_REQUEST
                {
                    ConnectionIndex = AdapterNumber,
                    wValue = (short)((descriptorType << 8) | index),
                    wIndex = languageId,
                    wLength = descriptorSize
                };
                Marshal.StructureToPtr(request, buffer, false);
                if (!WinApi.DeviceIoControl(hub, WinApi.IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION, buffer, requestSize + descriptorSize, buffer, requestSize + descriptorSize, out var bytesReturned, IntPtr.Zero)
                    || bytesReturned <= requestSize)
                {
                    return null;
                }

                var descriptor = new byte[bytesReturned - requestSize];
                Marshal.Copy(buffer + requestSize, descriptor, 0, descriptor.Length);
                return descriptor;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
