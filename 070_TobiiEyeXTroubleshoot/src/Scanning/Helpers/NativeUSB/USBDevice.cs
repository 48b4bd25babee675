using Tobii.EyeX.Troubleshoot.NativeWinApi;

namespace Tobii.EyeX.Troubleshoot.Scanning.Helpers.NativeUSB
{
    /// <summary>
    ///     This class implements the USB device object. In the Windows Device Manager, external USB devices are listed under
    ///     the hub to which they are connected.
    /// </summary>
    public class USBDevice : Device
    {
        #region Constructors

        public USBDevice(Device parent, WinApi.USB_DEVICE_DESCRIPTOR deviceDescriptor, int adapterNumber) : this(parent, deviceDescriptor, adapterNumber, null)
        {
        }

        public USBDevice(Device parent, WinApi.USB_DEVICE_DESCRIPTOR deviceDescriptor, int adapterNumber, string devicePath) : base(parent, deviceDescriptor, adapterNumber, devicePath)
        {
        }

        #endregion

        protected override string GetAsText()
        {
            if (string.IsNullOrEmpty(DeviceDescription))
            {
                // Without a description only the port is shown, and ConfigurationDescriptor is not
                // read.
                return $"[Port{AdapterNumber}]";
            }
            // The USB descriptor gives MaxPower in 2 mA units, so a raw value of 50 is shown as
            // 100 mA.
            return $"[Port{AdapterNumber}] {DeviceDescription} with MaxPower : {ConfigurationDescriptor.MaxPower * 2} mA";
        }
    }
}
