namespace Tobii.Tech.NETCommon.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A facade class wrapping the  SetupApi dll
    /// </summary>
    public abstract class SetupApiFacade
    {
        /// <summary>
        /// Used for SetupDiOpenRegKey, indicates the
        /// device's hardware-specific information key
        /// </summary>
        public const int DIREG_DEV = 1;

        /// <summary>
        /// Used for SetupDiOpenRegKey Read access
        /// </summary>
        public const int KEY_READ = 131097;

        /// <summary>
        /// Invalid handle value
        /// </summary>
        public const int INVALID_HANDLE_VALUE = -1;

        /// <summary>
        /// 1024 byte buffer
        /// </summary>
        public const int MaxBufSize = 1024;

        /// <summary>
        /// A facade class representing the DevBroadcastDeviceInterface struct
        /// </summary>
        public struct DevBroadcastDeviceInterface
        {
            /// <summary>
            /// dbcc_size
            /// </summary>
            public int DbccSize;

            /// <summary>
            /// dbcc_type
            /// </summary>
            public int DbccDeviceType;

            /// <summary>
            /// dbcc_reserved
            /// </summary>
            public int DbccReserved;

            /// <summary>
            /// GUID of the class
            /// </summary>
            public Guid DbccClassGuid;

            /// <summary>
            /// name of the device
            /// </summary>
            public short DbccName;
        }

        /// <summary>
        /// A facade class representing the DevBroadcastDeviceInterface1 struct used to get device path
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DevBroadcastDeviceInterface1
        {
            /// <summary>
            /// dbcc_size
            /// </summary>
            public int DbccSize;

            /// <summary>
            /// dbcc_type
            /// </summary>
            public int DbccDeviceType;

            /// <summary>
            /// dbcc_reserved
            /// </summary>
            public int DbccReserved;

            /// <summary>
            /// GUID of the class
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
            public byte[] DbccClassGuid;

            /// <summary>
            /// name of the device
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public char[] DbccName;
        }

        /// <summary>
        /// A facade class representing the DevBroadcastHdr struct
        /// </summary>
        public struct DevBroadcastHdr
        {
            /// <summary>
            /// dbch_size
            /// </summary>
            public int DbchSize;

            /// <summary>
            /// dbch_devicetype
            /// </summary>
            public int DbchDeviceType;

            /// <summary>
            /// dbch_reserved
            /// </summary>
            public int DbchReserved;
        }

        /// <summary>
        /// A facade class representing the DevBroadcastOem struct
        /// </summary>
        public struct DevBroadcastOem
        {
            /// <summary>
            /// dbco_size
            /// </summary>
            public int DbcoSize;

            /// <summary>
            /// dbco_devicetype
            /// </summary>
            public int DbcoDeviceType;

            /// <summary>
            /// dbco_reserved
            /// </summary>
            public int DbcoReserved;

            /// <summary>
            /// dbco_identifier
            /// </summary>
            public int DbcoIdentifier;

            /// <summary>
            /// dbco_suppfunc
            /// </summary>
            public int DbcoSuppFunc;
        }

        /// <summary>
        /// A facade class representing the DevBroadcastVolume struct
        ///     the real difference between Volume and Port... lovely
        /// </summary>
        public struct DevBroadcastVolume
        {
            /// <summary>
            /// dbcv_size
            /// </summary>
            public int DbcvSize;

            /// <summary>
            /// dbcv_devicetype
            /// </summary>
            public int DbcvServiceType;

            /// <summary>
            /// dbcv_reserved
            /// </summary>
            public int DbcvReserved;

            /// <summary>
            /// dbcv_unitmask
            /// </summary>
            public int DbcvUnitMask;

            /// <summary>
            /// dbcv_flags
            /// </summary>
            public int DbcvFlags;
        }

        /// <summary>
        /// A facade class representing the SpDevInfoData struct
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SpDevInfoData
        {
            /// <summary>
            ///  Size of the structure, in bytes.
            ///  The caller must set this member to Marshal.SizeOf(typeof(SpDevinfoData)) 
            /// </summary>
            public int CbSize;

            /// <summary>
            /// Instance of the class GUID to which the device belongs 
            /// </summary>
            public Guid ClassGuid;

            /// <summary>
            /// Handle to the device's deviceenumerator
            /// </summary>
            public uint DevInst;

            /// <summary>
            /// This is an address that points to a per-device instance certificate when the specified device is being opened by UMPNPMGR.DLL from within the Device Manager. The SetupDiXxx functions that open, create or otherwise give access to a device's SP_DEVINFO_DATA in fact return not a pointer to RefClass but to Reserved.
            /// </summary>
            public IntPtr Reserved;
        }

        /// <summary>
        /// A facade class representing the SpDeviceInterfaceData struct
        /// </summary>
        public struct SpDeviceInterfaceData
        {
            /// <summary>
            /// Size of this structure, in bytes
            /// </summary>
            public uint CbSize;

            /// <summary>
            /// Instance of the class GUID to which the device interface belongs
            /// </summary>
            public Guid InterfaceClassGuid;

            /// <summary>
            /// Combination of the following flags
            /// SPINT_ACTIVE        The device interface is active (enabled). The system sets this flag if IoRegisterDeviceInterface has been called for the given symbolic link, and then enabled it by calling IoSetDeviceInterfaceState. If either of these has not yet occurred for this device interface, SPINT_ACTIVE is not set.
            /// SPINT_DEFAULT       The device interface is the default interface for the given interface class.
            /// SPINT_REMOVED       The device interface has been removed. The system sets this flag after the driver for a device calls the IoDeleteDeviceInterface function to remove the device interface. The system does not set this flag if the driver unregisters a device interface without first disabling it.
            /// </summary>
            public uint Flags;

            /// <summary>
            /// Reserved field: set to zero and do not alter or otherwise use.
            /// </summary>
            public IntPtr Reserved;
        }

        /// <summary>
        /// A facade class representing the SpDeviceInterfaceDetailData struct
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SpDeviceInterfaceDetailData
        {
            /// <summary>
            /// Size of this structure, in bytes
            /// </summary>
            public uint CbSize;

            /// <summary>
            /// Device path of the device interface like @"USB#Vid_047c&amp;Pid_cb07#2525003945323#{c8032cc1-79c3-4f7f-8a6f-2f154d3547c2}"
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DevicePath;
        }

        /// <summary> GUID to find Usb Raw Devices (No idea why it's in hex)</summary>
        public static Guid UsbRawDevice = new Guid("A5DCBF10-6530-11D2-901F-00C04FB951ED");

        /// <summary> GUID to find Usb STORAGE Devices (No idea why it's in hex)</summary>
        public static Guid UsbDiskDevice = new Guid("53f56307-b6bf-11d0-94f2-00a0c91efb8b");

        /// <summary> GUID to find Usb Network adaptors (No idea why it's in hex)</summary>
        public static Guid UsbNetworkCard = new Guid("ad498944-762f-11d0-8dcb-00c04fc3358c");

        /// <summary> GUID to find Usb Human Interface Devices (No idea why it's in hex)</summary>
        public static Guid UsbHumanInterfaceDevice = new Guid("4D1E55B2-F16F-11CF-88CB-001111000030");

        /// <summary> GUID to find Usb Palm devices (No idea why it's in hex)</summary>
        public static Guid UsbPalm = new Guid("784126BF-4190-11D4-B5C2-00C04F687A67");

        /// <summary> GUID to find Monitor devices (No idea why it's in hex)</summary>
        public static Guid Monitor = new Guid("4D36E96E-E325-11CE-BFC1-08002BE10318");

        /// <summary>
        /// For use with the RegisterDeviceNotification function.The hRecipient parameter is a window handle.
        /// </summary>
        public const int DeviceNotifyWindowHandle = 0x00000000;

        /// <summary>
        /// For use with the RegisterDeviceNotification function. The hRecipient parameter is a service status handle.
        /// </summary>
        public const int DeviceNotifyServiceHandle = 0x00000001;

        /// <summary>
        /// Notifies the recipient of device interface events for all device interface classes. (The dbcc_classguid member is ignored.)
        ///     This value can be used only if the dbcc_devicetype member is DBT_DEVTYP_DEVICEINTERFACE.
        /// </summary>
        public const int DeviceNotifyAllInterfaceClasses = 0x00000004;

        /// <summary>
        /// A new device arrived!
        /// </summary>
        public const int DbtDeviceArrival = 0x8000; // 文bt System detected a new device
        /// <summary>
        /// Config changed?
        /// </summary>
        public const int DbtConfigChangeCanceled = 0x0019; // 文bt A request to change the current configuration (dock or undock) has been canceled.        
        
        /// <summary>
        /// Config changed?
        /// </summary>
        public const int DbtConfigChanged = 0x0018; // 文bt The current configuration has changed, due to a dock or undock.
        
        /// <summary>
        /// Custom Event
        /// </summary>
        public const int DbtCustomEvent = 0x8006; // 文bt A custom event has occurred.

        /// <summary>
        /// A Device is being removed
        /// </summary>
        public const int DbtDeviceQueryRemove = 0x8001; // 文bt Permission is requested to remove a device or piece of media. Any application can deny this request and cancel the removal.
        
        /// <summary>
        /// An attempt to remove a device has failed. 
        /// </summary>
        public const int DbtDeviceQueryRemoveFailed = 0x8002; // 文bt A request to remove a device or piece of media has been canceled.
        
        /// <summary>
        /// A device or piece of media has been removed. 
        /// </summary>
        public const int DbtDeviceRemoveComplete = 0x8004; // 文bt A device or piece of media has been removed.
        
        /// <summary>
        /// A device is being removed (Pending)
        /// </summary>
        public const int DbtDeviceRemovePending = 0x8003; // 文bt A device or piece of media is about to be removed. Cannot be denied.
        
        /// <summary>
        /// Device has become available, driver has finished with a device
        /// </summary>
        public const int DbtDeviceTypeSpecific = 0x8005; // 文bt  A device-specific event has occurred.
        
        /// <summary>
        /// A device has been added to or removed from the system. 
        /// </summary>
        public const int DbtDevNodesChanged = 0x0007; // 文bt A device has been added to or removed from the system.
        
        /// <summary>
        /// Permission is requested to change the current configuration (dock or undock).
        /// </summary>
        public const int DbtQueryChangeConfig = 0x0017; // 文bt Permission is requested to change the current configuration (dock or undock).

        /// <summary>
        /// Specifies the parameter is a user-defined message
        /// </summary>
        public const int DbtUserDefined = 65535; // 文bt The meaning of this message is user-defined

        /// <summary>
        /// Specifies something involving interfaces
        /// Not sure what this does
        /// </summary>
        public const int DbtDevTypeDeviceInterface = 5; // 文bt Class of devices. This structure is a DEV_BROADCAST_DEVICEINTERFACE structure.
        
        /// <summary>
        /// File System Handle
        /// </summary>
        public const int DbtDevTypeHandle = 6; // 文bt File system handle. This structure is a DEV_BROADCAST_HANDLE structure.
        
        /// <summary>
        /// OEM?
        /// </summary>
        public const int DbtDevTypeOem = 0x000000000; // 文bt OEM- or IHV-defined device type. This structure is a DEV_BROADCAST_OEM structure.
        
        /// <summary>
        /// Port device type..?
        /// </summary>
        public const int DbtDevTypePort = 0x00000003; // 文bt Port device (serial or parallel). This structure is a DEV_BROADCAST_PORT structure.
        
        /// <summary>
        /// Device volume
        /// </summary>
        public const int DbtDevTypeVolume = 0x00000002; // 文bt Logical volume. This structure is a DEV_BROADCAST_VOLUME structure.

        /// <summary>
        /// Limits the returned handle to currently present device interfaces. If this flag is not specified, device interfaces previously present in the information element are returned.
        ///     If this flag is specified, then either DIGCF_ALLCLASSES or enumeratorParameter must be specified as well.
        ///     This flag is not compatible with DIGCF_ALLCLASSES.
        /// Always returns the emptied set, you should always want this.
        /// </summary>
        public const int DigCfPresent = 2;

        /// <summary>
        /// Returns a list of the systems device interfaces.
        /// Only device interfaces for which the corresponding driver is loaded, or the corresponding driver can be loaded will be returned.
        /// </summary>
        public const int DigCfDeviceInterface = 0x10;

        /// <summary>
        /// Returns only devices associated with the system default device interface class.
        /// </summary>
        public const int DigCfDefault = 0x00000001;

        /// <summary>
        /// Return all device interfaces for enumeration (supplied in the information element)
        /// and either install them in the system (still need to research) or set them as present devices on the system.
        /// </summary>
        public const int DigCfProfile = 0x00000008;

        /// <summary>
        /// Returns a list of devices of all Setup classes supported by the system, including the No-Install class.
        ///     This flag may not be combined with any of the other flags except DIGCF_PRESENT.
        ///     This flag is not compatible with DIGCF_DEVICEINTERFACE or DIGCF_PROFILE.
        ///     When the DIGCF_ALLCLASSES flag is set, SetupDiGetClassDevs will return a device for each device node (devnode) that is present in the firmware's static description of the device tree.
        ///     This description is provided to Windows by the system firmware via mechanisms such as ACPI.
        ///     If a device is not present in this static firmware description, it will not be returned.
        /// </summary>
        public const int DigCfAllClasses = 0x00000004;

        /// <summary>
        /// Specify this flag to get access to key for all hw profiles
        /// </summary>
        public const int DICS_FLAG_GLOBAL = 0x00000001;
        
        /// <summary>
        /// Returns a handle to a device information set that contains the requested device elements.
        /// </summary>
        /// <param name="classGuid">GUID of the device types to return</param>
        /// <param name="enumerator">Handle to device type being concerned, e.g USB</param>
        /// <param name="hwndParent">Parent window</param>
        /// <param name="flags">Behavior of the call, can be combination of all the above flags</param>
        /// <returns>Handle to a device information set</returns>
        public abstract IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);
        
        /// <summary>
        /// Returns a structure which identifies a specific Plug and Play device interface
        /// </summary>
        /// <param name="deviceInfoHandle">Handle to a device information set</param>
        /// <param name="deviceInfo">Pointer to a particular device information element for which a device interface is to be returned. If this parameter is specified, only interfaces for the specified device information element are returned. If no device information element is specified, interfaces for all device information element in the set are returned</param>
        /// <param name="interfaceClassGuid">(This parameter is either a pointer to a GUID for a device interface class or IntPtr.Zero) A pointer to a GUID for a device interface class. This pointer is specified when the caller wishes to retrieve information that pertains to a specific class of devices</param>
        /// <param name="memberIndex">Zero based index into a list of interfaces in device information element. To retrieve information about all of the interfaces exposed by the members of a device information set, an application must call SetupDiEnumDeviceInterfaces with MemberIndex starting at 0, and then increment MemberIndex until there are no more values left. (returns false).</param>
        /// <param name="deviceInterfaceData">Pointer to a caller-allocated buffer that contains, on successful return, a completed SP_DEVICE_INTERFACE_DATA structure</param>
        /// <returns>True on success</returns>
        public abstract bool SetupDiEnumDeviceInterfaces(
            IntPtr deviceInfoHandle,
            IntPtr deviceInfo,
            ref Guid interfaceClassGuid,
            uint memberIndex,
            ref SpDeviceInterfaceData deviceInterfaceData);
        
        /// <summary>
        /// Gets detailed information about a device interface.
        /// 
        /// This particular function seem necessary to get the actual device path..'
        /// 
        /// Calling this function twice is essential. The first time you call the it you can find the required buffer size.
        /// Allocate the buffer and do the second call. This is stupid,
        /// but this is the way they designed the api and there's no other way around it.
        /// </summary>
        /// <param name="deviceInfoHandle">Handle to the device information set that contains the interface and its underlying device</param>
        /// <param name="deviceInterfaceData">Pointer to an SP_DEVICE_INTERFACE_DATA structure that specifies the interface in DeviceInfoSet for which to retrieve details</param>
        /// <param name="deviceInterfaceDetailData">Pointer to an SP_DEVICE_INTERFACE_DETAIL_DATA structure to receive information about the specified interface. This parameter is optional and can be (IntPtr.Zero). This parameter must be (IntPtr.Zero)</param>
        /// <param name="deviceInterfaceDetailDataSize">Size of the DeviceInterfaceDetailData buffer. The buffer must be at least (sizeof(SP_DEVICE_INTERFACE_DETAIL_DATA)) bytes. And the size for a detailed info struct (Useful for device comparing is its string)</param>
        /// <param name="requiredSize">Pointer to a variable of type DWORD that receives the required size of the DeviceInterfaceDetailData buffer</param>
        /// <param name="deviceInfoData">Pointer to a buffer that receives information about the device that supports the requested interface. The caller must set DeviceInfoData.cbSize to the size of the SP_DEVINFO_DATA structure. This parameter is optional and can be NULL. This parameter must be NULL This parameter is optional and can be (IntPtr.Zero). This parameter must be (IntPtr.Zero)</param>
        /// <returns>Return true on success</returns>
        public abstract bool SetupDiGetDeviceInterfaceDetail(
            IntPtr deviceInfoHandle,
            ref SpDeviceInterfaceData deviceInterfaceData,
            IntPtr deviceInterfaceDetailData,
            uint deviceInterfaceDetailDataSize,
            out uint requiredSize,
            IntPtr deviceInfoData);

        /// <summary>
        /// Gets detailed information about a device interface
        /// </summary>
        /// <param name="deviceInfoHandle">Handle to the device information set that contains the interface and its underlying device</param>
        /// <param name="deviceInterfaceData">Pointer to an SP_DEVICE_INTERFACE_DATA structure that specifies the interface in DeviceInfoSet for which to retrieve details</param>
        /// <param name="deviceInterfaceDetailData">Pointer to an SP_DEVICE_INTERFACE_DETAIL_DATA structure to receive information about the specified interface. This parameter is optional and can be (IntPtr.Zero). This parameter must be (IntPtr.Zero)</param>
        /// <param name="deviceInterfaceDetailDataSize">Size of the DeviceInterfaceDetailData buffer. The buffer must be at least (sizeof(SP_DEVICE_INTERFACE_DETAIL_DATA)) bytes. And the size for a detailed info struct (Useful for device comparing is its string)</param>
        /// <param name="requiredSize">Pointer to a variable of type DWORD that receives the required size of the DeviceInterfaceDetailData buffer</param>
        /// <param name="deviceInfoData">Pointer to a buffer that receives information about the device that supports the requested interface. The caller must set DeviceInfoData.cbSize to the size of the SP_DEVINFO_DATA structure. This parameter is optional and can be (IntPtr.Zero). This parameter must be (IntPtr.Zero)</param>
        /// <returns>Return true on success</returns>
        public abstract bool SetupDiGetDeviceInterfaceDetail(
            IntPtr deviceInfoHandle,
            ref SpDeviceInterfaceData deviceInterfaceData,
            ref SpDeviceInterfaceDetailData deviceInterfaceDetailData,
            uint deviceInterfaceDetailDataSize,
            out uint requiredSize,
            IntPtr deviceInfoData);

        /// <summary>
        /// Returns information about a device.
        /// To retrieve information about all the devices in a device information set, an application must call SetupDiEnumDeviceInfo with MemberIndex set to 0 and increase MemberIndex until there are no more values left.
        /// </summary>
        /// <param name="deviceInfoSet">Handle to the device information set for which to return an SP_DEVINFO_DATA structure that represents a device information element</param>
        /// <param name="memberIndex">Zero based index into the list of devices in device information element.
        ///     To retrieve information about all of the device information elements in a device information set, an application must call SetupDiEnumDeviceInfo with MemberIndex starting at 0, and then increment MemberIndex until there are no more values left.</param>
        /// <param name="deviceInfoData">Pointer to a buffer that receives information about the device information element. The caller must set DeviceInfoData.cbSize to the size, in bytes, of the SP_DEVINFO_DATA structure.</param>
        /// <returns>Returns true if it successfully get the element, false indicates the end of the call is reached</returns>
        public abstract bool SetupDiEnumDeviceInfo(
            IntPtr deviceInfoSet,
            uint memberIndex,
            ref SpDevInfoData deviceInfoData);

        /// <summary>
        /// Retrieves the instance ID of a device
        /// </summary>
        /// <param name="DeviceInfoSet">Handle to the device information set that contains the interface and its underlying device</param>
        /// <param name="DeviceInfoData">Pointer to an SP_DEVINFO_DATA structure that specifies the device information element in DeviceInfoSet for which to retrieve details</param>
        /// <param name="DeviceInstanceId">The address of a buffer to receive a NULL-terminated string that identifies a device instance. Set to IntPtr.Zero to just retrieve the buffer size</param>
        /// <param name="DeviceInstanceIdSize">The size, in characters, of the DeviceInstanceId buffer. This value must include space for the terminating NULL character.</param>
        /// <param name="RequiredSize">A pointer to a variable that receives the size, in characters, of the buffer required to store the device instance ID</param>
        /// <returns>Returns true on success</returns>
        public abstract bool SetupDiGetDeviceInstanceId(
            IntPtr DeviceInfoSet,
            ref SpDevInfoData DeviceInfoData,
            IntPtr DeviceInstanceId,
            int DeviceInstanceIdSize,
            ref int RequiredSize);

        /// <summary>
        /// This function opens a registry key for device-specific configuration information.
        /// </summary>
        /// <param name="hDeviceInfoSet">Handle to the device information set that contains a device information element that represents the device for which to open a registry key.</param>
        /// <param name="deviceInfoData">Pointer to an SP_DEVINFO_DATA structure that specifies the device information element in DeviceInfoSet.</param>
        /// <param name="scope">Scope of the registry key to open. Can be one of DICS_FLAG_GLOBAL or DICS_FLAG_CONFIGSPECIFIC.</param>
        /// <param name="hwProfile">Hardware profile for which to open the key. If this parameter is zero, the key for the current hardware profile is opened.</param>
        /// <param name="parameterRegistryValueKind">Type of key to open.</param>
        /// <param name="samDesired">Value indicating the desired registry access for the new registry key(See eg: REGSAM_READ etc).</param>
        /// <returns>Returns a handle to the device-specific registry key or the INVALID_HANDLE_VALUE.</returns>
        public abstract IntPtr SetupDiOpenDevRegKey(
            IntPtr hDeviceInfoSet,
            ref SpDevInfoData deviceInfoData,
            int scope,
            int hwProfile,
            int parameterRegistryValueKind,
            int samDesired);

        /// <summary>
        /// This function deletes a device information set and frees all associated memory.
        /// </summary>
        /// <param name="hDevInfo">Handle to the device information set to delete.</param>
        /// <returns>Returns true if succeed, else false.</returns>
        public abstract bool SetupDiDestroyDeviceInfoList(IntPtr hDevInfo);
    }
}
