using System;
using System.Runtime.InteropServices;

namespace Tobii.EyeX.Troubleshoot.NativeWinApi
{
    /// <summary>
    /// The SetupAPI and USB hub I/O controls that enumerate the USB controllers, hubs and devices; the shared SetupAPI
    /// definitions come from the interop library's WinApi.
    /// </summary>
    public abstract class WinApi : Tobii.Tech.NETCommon.Interop.WinApi
    {
        private const string SetupApiDll = "setupapi.dll";
        private const string Kernel32Dll = "kernel32.dll";

        public const int INVALID_HANDLE_VALUE = -1;
        public const uint GENERIC_WRITE = 0x40000000;
        public const int FILE_SHARE_WRITE = 0x2;
        public const int OPEN_EXISTING = 3;
        public const int SPDRP_DEVICEDESC = 0x0;
        public const int SPDRP_DRIVER = 0x9;

        public const int IOCTL_USB_GET_NODE_INFORMATION = 0x220408;
        public const int IOCTL_USB_GET_NODE_CONNECTION_NAME = 0x220414;
        public const int IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION = 0x220410;
        public const int IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX = 0x220448;

        public const byte USB_CONFIGURATION_DESCRIPTOR_TYPE = 0x2;
        public const byte USB_STRING_DESCRIPTOR_TYPE = 0x3;

        [Flags]
        public enum DIGCF
        {
            DIGCF_DEFAULT = 0x1,
            DIGCF_PRESENT = 0x2,
            DIGCF_ALLCLASSES = 0x4,
            DIGCF_PROFILE = 0x8,
            DIGCF_DEVICEINTERFACE = 0x10
        }

        public enum USB_CONNECTION_STATUS
        {
            NoDeviceConnected,
            DeviceConnected,
            DeviceFailedEnumeration,
            DeviceGeneralFailure,
            DeviceCausedOvercurrent,
            DeviceNotEnoughPower,
            DeviceNotEnoughBandwidth,
            DeviceHubNestedTooDeeply,
            DeviceInLegacyHub
        }

        public enum UsbDeviceClass : byte
        {
            UnspecifiedDevice = 0x00,
            HubDevice = 0x09
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVICE_INTERFACE_DATA
        {
            public int cbSize;
            public Guid InterfaceClassGuid;
            public int Flags;
            public IntPtr Reserved;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SP_DEVICE_INTERFACE_DETAIL_DATA
        {
            public int cbSize;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
            public string DevicePath;
        }

        /// <summary>
        /// The device descriptor of a USB device (null for an empty port).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class USB_DEVICE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public short bcdUSB;
            public UsbDeviceClass bDeviceClass;
            public byte bDeviceSubClass;
            public byte bDeviceProtocol;
            public byte bMaxPacketSize0;
            public ushort idVendor;
            public ushort idProduct;
            public short bcdDevice;
            public byte iManufacturer;
            public byte iProduct;
            public byte iSerialNumber;
            public byte bNumConfigurations;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_CONFIGURATION_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public ushort wTotalLength;
            public byte bNumInterface;
            public byte bConfigurationsValue;
            public byte iConfiguration;
            public byte bmAttributes;

            /// <summary>In units of 2 mA.</summary>
            public byte MaxPower;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_NODE_CONNECTION_INFORMATION_EX
        {
            public int ConnectionIndex;
            public USB_DEVICE_DESCRIPTOR DeviceDescriptor;
            public byte CurrentConfigurationValue;
            public byte Speed;
            public byte DeviceIsHub;
            public short DeviceAddress;
            public int NumberOfOpenPipes;
            public USB_CONNECTION_STATUS ConnectionStatus;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct USB_NODE_CONNECTION_NAME
        {
            public int ConnectionIndex;
            public int ActualLength;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 2048)]
            public string NodeName;
        }

        /// <summary>
        /// USB_NODE_INFORMATION of a hub, cut to what is read: the hub descriptor's port count.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_NODE_INFORMATION
        {
            public int NodeType;
            public byte bDescriptorLength;
            public byte bDescriptorType;
            public byte bNumberOfPorts;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 73)]
            public byte[] Rest;
        }

        /// <summary>
        /// USB_DESCRIPTOR_REQUEST: the port and the setup packet; the descriptor follows it in the buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_DESCRIPTOR_REQUEST
        {
            public int ConnectionIndex;
            public byte bmRequest;
            public byte bRequest;
            public short wValue;
            public short wIndex;
            public short wLength;
        }

        [DllImport(SetupApiDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, int enumerator, IntPtr hwndParent, DIGCF flags);

        [DllImport(SetupApiDll, SetLastError = true)]
        public static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid, int memberIndex, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData);

        [DllImport(SetupApiDll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref SP_DEVICE_INTERFACE_DATA deviceInterfaceData, ref SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, ref int requiredSize, ref SP_DEVINFO_DATA deviceInfoData);

        [DllImport(Kernel32Dll, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateFile(string fileName, uint desiredAccess, int shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        [DllImport(Kernel32Dll, SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport(Kernel32Dll, SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr device, int ioControlCode, IntPtr inBuffer, int inBufferSize, IntPtr outBuffer, int outBufferSize, out int bytesReturned, IntPtr overlapped);
    }
}
