using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using Tobii.EyeX.Troubleshoot.NativeWinApi;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers.NativeUSB
{
    /// <summary>
    ///     This class implements the USB controller object. In the Windows Device Manager, USB controllers are listed under
    ///     the Universal Serial Bus controllers branch in the tree.
    /// </summary>
    public class USBController : Device
    {
        /// <summary>
        /// Passed by ref to the SetupDi calls, which a readonly field permits only inside a
        /// constructor, so all enumeration has to stay in this constructor.
        /// </summary>
        private readonly Guid _classGuid = new Guid("3abf6f2d-71c4-462a-8a92-1e6861e6af27");

        #region Constructor

        public USBController(Device parent, int index) : base(parent, null, index, null)
        {
            // One 2048-byte buffer serves both registry reads. The same 2048 is passed as its
            // length, so the two numbers must change together.
            var tempBuffer = Marshal.AllocHGlobal(2048);

            // DIGCF_PRESENT leaves out devices that are not attached. DIGCF_DEVICEINTERFACE makes
            // the GUID an interface class, as SetupDiEnumDeviceInterfaces needs.
            var deviceInfo = WinApi.SetupDiGetClassDevs(ref _classGuid, 0, IntPtr.Zero, WinApi.DIGCF.DIGCF_PRESENT | WinApi.DIGCF.DIGCF_DEVICEINTERFACE);

            var interfaceData = new WinApi.SP_DEVICE_INTERFACE_DATA
            {
                cbSize = Marshal.SizeOf(typeof(WinApi.SP_DEVICE_INTERFACE_DATA))
            };

            // SetupDiEnumDeviceInterfaces allow us to enumerate interface devices
            if (WinApi.SetupDiEnumDeviceInterfaces(deviceInfo, IntPtr.Zero, ref _classGuid, index, ref interfaceData) == false)
            {
                // An index past the last present controller ends here, so enumerating by
                // increasing index stops with this exception.
                Marshal.FreeHGlobal(tempBuffer);
                WinApi.SetupDiDestroyDeviceInfoList(deviceInfo);
                throw new Exception("No usb controller found!");
            }
            var deviceData = new WinApi.SP_DEVINFO_DATA
            {
                cbSize = Marshal.SizeOf(typeof(WinApi.SP_DEVINFO_DATA))
            };

            // SP_DEVICE_INTERFACE_DETAIL_DATA is a variable length struct
            // Because it ends with a name that is declared as an string of unknown length
            // We need to manually determine the size of the strcut without this string
            var iData = new WinApi.SP_DEVICE_INTERFACE_DETAIL_DATA { cbSize = 4 + Marshal.SystemDefaultCharSize };
            var requiredSize = 0;

            // If this call fails, DevicePath, DeviceDescription and DriverKey all stay unset, but
            // the hub below is still built with the unset path.
            if (WinApi.SetupDiGetDeviceInterfaceDetail(deviceInfo, ref interfaceData, ref iData, 2048, ref requiredSize, ref deviceData))
            {
                DevicePath = iData.DevicePath;

                var size = 0;
                var regType = 1;

                if (WinApi.SetupDiGetDeviceRegistryProperty(deviceInfo, ref deviceData, WinApi.SPDRP_DEVICEDESC, ref regType, tempBuffer, 2048, ref size))
                {
                    DeviceDescription = Marshal.PtrToStringAuto(tempBuffer);
                }

                // Reuses the buffer. The description was already copied into a managed string, so
                // overwriting it is harmless.
                if (WinApi.SetupDiGetDeviceRegistryProperty(deviceInfo, ref deviceData, WinApi.SPDRP_DRIVER, ref regType, tempBuffer, 2048, ref size))
                {
                    DriverKey = Marshal.PtrToStringAuto(tempBuffer);
                }
            }

            Marshal.FreeHGlobal(tempBuffer);
            WinApi.SetupDiDestroyDeviceInfoList(deviceInfo);


            try
            {
                // The hub is rooted at this controller's interface path.
                Devices.Add(new UsbHub(this, null, DevicePath));
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Callers get a plain Exception with only the hub's message, so the original
                // exception type is not kept.
                throw new Exception(e.Message);
            }
        }

        #endregion

        #region Public methods

        protected override string GetAsText()
        {
            return DeviceDescription;
        }

        #endregion
    }
}
