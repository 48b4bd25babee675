/*
 * Builds the list of display devices by walking each path in a PathsAndModes object. Each path's
 * monitor instance id and adapter name are paired with a WMI brightness-support check and with
 * EDID-based monitor info keyed by instance id. Both lookups are gathered once, before the loop,
 * and shared by every path. Paths missing either name are dropped, and the result is held as an
 * array for enumeration, counting and filtering by adapter name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Tobii.Tech.NETCommon.Displays
{
    public class DisplayDevices : IEnumerable<IDisplayDevice>
    {
        /// <summary>
        /// Set once by the constructor; Count, enumeration and GetFromDeviceName all read this
        /// array.
        /// </summary>
        public readonly IDisplayDevice[] Devices;

        public DisplayDevices(IDisplayDevice[] devices)
        {
            Devices = devices;
        }

        /// <summary>
        /// Devices keep path order, minus the skipped paths; if the WMI query fails, every device
        /// reports no brightness support.
        /// </summary>
        public static DisplayDevices FromPathsAndModes(PathsAndModes pathsAndModes)
        {
            var monitorsWithBrightnessSupport = GetMonitorsWithBrightnessSupport();
            var monitorInfos = GetMonitorInfos();

            var numberOfPaths = pathsAndModes.Paths.Length;
            var displayDevices = new List<DisplayDevice>();
            for (var pathIndex = 0; pathIndex < numberOfPaths; pathIndex++)
            {
                var displayDevice = Create(pathIndex, pathsAndModes, monitorsWithBrightnessSupport, monitorInfos);
                if (displayDevice != null)
                {
                    displayDevices.Add(displayDevice);
                }
            }

            return new DisplayDevices(displayDevices.ToArray<IDisplayDevice>());
        }

        public int Count => Devices.Length;

        public IEnumerator<IDisplayDevice> GetEnumerator()
        {
            return ((IEnumerable<IDisplayDevice>) Devices).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// string.Equals here is ordinal and case-sensitive, and every device on a matching adapter
        /// is returned, not just the first.
        /// </summary>
        public IEnumerable<IDisplayDevice> GetFromDeviceName(string displayDeviceName)
        {
            return Devices
                .Select(x => x)
                .Where(x => x.AdapterDeviceName.Equals(displayDeviceName));
        }

        /// <summary>
        /// Keys are DeviceInstanceId as read; ToDictionary throws if two monitors share an id, and
        /// Create looks keys up in upper case.
        /// </summary>
        private static Dictionary<string, MonitorInfo> GetMonitorInfos()
        {
            var monitorInfoReader = new MonitorInfoReader(new EdidDataInfoReader());
            return monitorInfoReader.GetMonitorInformation().ToDictionary(
                monitorInfo => monitorInfo.DeviceInstanceId);
        }

        private static DisplayDevice Create(int pathIndex, PathsAndModes pathsAndModes,
            HashSet<string> instancesWithBrightnessSupport, Dictionary<string, MonitorInfo> monitorInfos)
        {
            _ = pathsAndModes.Paths[pathIndex];
            var monitorDeviceInstanceId = pathsAndModes.GetMonitorDeviceInstanceId(pathIndex);
            var adapterDeviceName = pathsAndModes.GetAdapterDeviceName(pathIndex);

            // if we get a null names, we can not use the display.
            if (string.IsNullOrEmpty(monitorDeviceInstanceId) || string.IsNullOrEmpty(adapterDeviceName))
            {
                return null;
            }

            var hasBrightnessSupport = instancesWithBrightnessSupport.Contains(monitorDeviceInstanceId);
            // The lookup uses the upper-cased id and throws KeyNotFoundException when no monitor
            // info has that key, while the brightness check above uses the id unchanged.
            var monitorInfo = monitorInfos[monitorDeviceInstanceId.ToUpper()];

            return new DisplayDevice(adapterDeviceName, monitorDeviceInstanceId, hasBrightnessSupport,
                monitorInfo);
        }

        /// <summary>
        /// Reads instance names of the WmiMonitorBrightness class; a ManagementException is
        /// swallowed and leaves the set empty rather than failing the whole scan.
        /// </summary>
        private static HashSet<string> GetMonitorsWithBrightnessSupport()
        {
            var scope = new ManagementScope(@"root\WMI");
            var query = new SelectQuery("SELECT * FROM WmiMonitorBrightness");

            var instancesWithBrightnessSupport = new HashSet<string>();

            try
            {
                using (var searcher = new ManagementObjectSearcher(scope, query))
                using (var collection = searcher.Get())
                {
                    foreach (var mo in collection)
                    {
                        var monitorInstance = mo.Properties["InstanceName"].Value.ToString();
                        // clear postfix _0 from names
                        if (monitorInstance.EndsWith("_0"))
                            monitorInstance = monitorInstance.Substring(0, monitorInstance.Length - 2);

                        instancesWithBrightnessSupport.Add(monitorInstance);
                    }
                }
            }
            catch (ManagementException)
            {
            }

            return instancesWithBrightnessSupport;
        }
    }
}
