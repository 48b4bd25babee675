using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Tobii.Service.Util
{
    /// <summary>
    /// Enables or disables devices through the configuration manager: walks the device tree from
    /// its root (CM_Get_Child, CM_Get_Sibling) and toggles every device whose instance id
    /// (CM_Get_Device_ID, e.g. ROOT\TOBIIVCAM\0000) the filter accepts. Needs administrator rights.
    /// </summary>
    internal static class DeviceStateSwitcher
    {
        private const string CfgMgr = "cfgmgr32.dll";
        private const int CrSuccess = 0;
        private const int CrNoSuchDevnode = 0x0D;
        private const int MaxDeviceIdLength = 200;

        [DllImport(CfgMgr, CharSet = CharSet.Unicode)]
        private static extern int CM_Locate_DevNode(out int devInst, string deviceId, int flags);

        [DllImport(CfgMgr)]
        private static extern int CM_Get_Child(out int child, int devInst, int flags);

        [DllImport(CfgMgr)]
        private static extern int CM_Get_Sibling(out int sibling, int devInst, int flags);

        [DllImport(CfgMgr, CharSet = CharSet.Unicode)]
        private static extern int CM_Get_Device_ID(int devInst, StringBuilder buffer, int bufferLength, int flags);

        [DllImport(CfgMgr)]
        private static extern int CM_Enable_DevNode(int devInst, int flags);

        [DllImport(CfgMgr)]
        private static extern int CM_Disable_DevNode(int devInst, int flags);

        /// <returns>True if at least one device matched the filter and was toggled.</returns>
        /// <exception cref="ApplicationException">The device tree could not be read or a device not toggled.</exception>
        public static bool ToggleDevice(Func<string, bool> filter, bool enable)
        {
            try
            {
                Check(CM_Locate_DevNode(out var root, null, 0), "CM_Locate_DevNode");
                return ToggleChildren(root, filter, enable);
            }
            catch (DllNotFoundException e)
            {
                throw new ApplicationException("The configuration manager is not available", e);
            }
        }

        private static bool ToggleChildren(int parent, Func<string, bool> filter, bool enable)
        {
            var toggled = false;
            var result = CM_Get_Child(out var devInst, parent, 0);
            while (result == CrSuccess)
            {
                var deviceId = new StringBuilder(MaxDeviceIdLength + 1);
                Check(CM_Get_Device_ID(devInst, deviceId, deviceId.Capacity, 0), "CM_Get_Device_ID");
                if (filter(deviceId.ToString()))
                {
                    Check(enable ? CM_Enable_DevNode(devInst, 0) : CM_Disable_DevNode(devInst, 0),
                        $"Toggling {deviceId} to {enable}");
                    toggled = true;
                }

                toggled |= ToggleChildren(devInst, filter, enable);
                result = CM_Get_Sibling(out devInst, devInst, 0);
            }

            if (result != CrNoSuchDevnode)
            {
                Check(result, "Walking the device tree");
            }
            return toggled;
        }

        private static void Check(int result, string what)
        {
            if (result != CrSuccess)
            {
                throw new ApplicationException($"{what} failed (CONFIGRET {result})");
            }
        }
    }
}
