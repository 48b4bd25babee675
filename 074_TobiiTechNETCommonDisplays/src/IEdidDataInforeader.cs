using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Displays
{
    /// <summary>
    /// Reads a monitor's EDID. Each overload takes either a SetupAPI device-info handle with its
    /// data record, or a device instance identifier whose format depends on the Windows version.
    /// The raw overloads return the 128-byte block, and the others return parsed native resolution
    /// and size.
    /// </summary>
    public interface IEdidDataInfoReader
    {
        /// <summary>
        /// Read raw edid data info (128 bytes) from the given device information and data
        /// </summary>
        byte[] ReadRawEdidDataInfo(
            System.IntPtr hDevInfo,
            ref WinApi.SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// Read raw edid data info (128 bytes) from the given device instance identifier
        ///
        /// The result is platform dependent:
        /// On windows 8, the instance ID will be a <i>device protocol</i> on the format
        /// - <c>MonitorDevicePath#edd6bfa40e00ee03#17bed888-7865-47f3-a257-fab054c19bf6</c>
        /// 
        /// Whereas on Windows Vista & Server 2008 it will be the <i>driver registry path</i> on the format
        /// - <c>DISPLAY\TMP16BA\3&22e0156&1&UID_100106</c>
        /// 
        /// </summary>
        byte[] ReadRawEdidDataInfo(string deviceInstanceId);

        /// <summary>
        /// Read edid data info containing native resolution and size from the given device information and data
        /// </summary>
        EdidDataInfo ReadEdidDataInfo(
            System.IntPtr hDevInfo,
            ref WinApi.SP_DEVINFO_DATA deviceInfoData);

        /// <summary>
        /// Read edid data info containing native resolution and size from the given device instance identifier
        ///
        /// The result is platform dependent:
        /// On windows 8, the instance ID will be a <i>device protocol</i> on the format
        /// - <c>MonitorDevicePath#edd6bfa40e00ee03#17bed888-7865-47f3-a257-fab054c19bf6</c>
        /// 
        /// Whereas on Windows Vista & Server 2008 it will be the <i>driver registry path</i> on the format
        /// - <c>DISPLAY\TMP16BA\3&22e0156&1&UID_100106</c>
        /// 
        /// </summary>
        EdidDataInfo ReadEdidDataInfo(string deviceInstanceId);
    }
}
