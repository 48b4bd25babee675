/*
 * Static helpers that check whether a display device contains a monitor, choose which monitor id
 * to use, and open the Windows display settings page.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Tobii.Configuration.Common.DisplayUtils;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Configuration.MonitorMapping
{
    public static class MonitorMappingHelper
    {
        public static bool DisplayDeviceContainsMonitor(IDisplayDevice displayDevice, string monitorInstanceId)
        {
            // A null device gives false; matching is exact and case-sensitive, and SingleOrDefault
            // throws if two monitors share the id.
            return displayDevice?.DisplayMonitors.SingleOrDefault(x => x.MonitorInstanceId.Equals(monitorInstanceId)) != null;
        }

        /// <summary>
        /// Precedence: no device or no monitors gives null, a single monitor wins outright, then
        /// the selected id if it is present, then the persisted id if it is present, then the first
        /// monitor; with monitors A and B, no selection and B persisted, the result is B.
        /// </summary>
        public static string GetMonitorInstanceId(IDisplayDevice displayDevice, string selectedMonitorInstanceId, string persistedMonitorInstanceId)
        {
            if (displayDevice == null)
            {
                return null;
            }

            if (!displayDevice.DisplayMonitors.Any())
            {
                return null;
            }

            if (displayDevice.DisplayMonitors.Count() == 1)
            {
                return displayDevice.DisplayMonitors.First().MonitorInstanceId;
            }

            if (selectedMonitorInstanceId != null && displayDevice.DisplayMonitors.Any(x => x.MonitorInstanceId.Equals(selectedMonitorInstanceId)))
            {
                return selectedMonitorInstanceId;
            }

            if (persistedMonitorInstanceId != null && displayDevice.DisplayMonitors.Any(x => x.MonitorInstanceId.Equals(persistedMonitorInstanceId)))
            {
                return persistedMonitorInstanceId;
            }

            return displayDevice.DisplayMonitors.First().MonitorInstanceId;
        }

        public static void OpenDisplaySettings()
        {
            try
            {
                // A launch failure is logged and not rethrown, so callers carry on.
                Process.Start("control.exe", "desk.cpl,Settings,@Settings");
            }
            catch (Exception exc)
            {
                typeof(MonitorMappingHelper).LogError("MonitorMapping: Could not open Window's control panel display settings screen resolution page.", exc);
            }
        }
    }
}
