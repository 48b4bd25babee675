/*
 * Asks Windows about the display setup: it counts active display paths with
 * GetDisplayConfigBufferSizes and compares them with Screen.AllScreens, and it checks WMI for
 * monitor brightness support.
 */
using Tobii.EyeX.Common.Interop;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.EyeX.Interaction.Core.Win32
{
    using System;
    using Microsoft.Win32;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    internal class DisplaySettingsInfo
    {
        [Flags]
        private enum QueryDisplayFlags : uint
        {
            Zero = 0x00000000,
            AllPaths = 0x00000001,
            OnlyActivePaths = 0x00000002,
            DatabaseCurrent = 0x00000004
        }

        [DllImport("User32.dll")]
        private static extern int GetDisplayConfigBufferSizes(QueryDisplayFlags flags, out int numPathArrayElements, out int numModeInfoArrayElements);

        /// <summary>
        /// More active paths than screens means several outputs show one screen; with 1 screen and
        /// 2 paths, this returns true. A failed query returns false.
        /// </summary>
        public static bool IsDisplayDuplicated()
        {
            int pathArrayElements;
            int modeInfoArrayElements;

            if (GetDisplayConfigBufferSizes(QueryDisplayFlags.OnlyActivePaths, out pathArrayElements, out modeInfoArrayElements) == 0)
            {
                return Screen.AllScreens.Length < pathArrayElements;
            }

            return false;
        }

        // Same heuristics are used to find out if the computer has active projectors, as in DisplaySettings::IsDisplayDuplicated.
        public static bool IsMoreThanOnePhysicalMonitor()
        {
            int pathArrayElements;
            int modeInfoArrayElements;
            // Unlike IsDisplayDuplicated, a failed query counts as true here.
            return GetDisplayConfigBufferSizes(QueryDisplayFlags.OnlyActivePaths, out pathArrayElements, out modeInfoArrayElements) != 0 // Query not successful
                || pathArrayElements > 1;  // More than one path => projectors
        }

        /// <summary>
        /// Returns true when WMI reports at least one WmiMonitorBrightness instance; a
        /// ManagementException gives false, and other exceptions propagate.
        /// </summary>
        public static bool CheckIfWmiBrightnessSupported()
        {
            var managementScope = new ManagementScope(@"root\WMI");
            var selectQuery = new SelectQuery("SELECT * FROM WmiMonitorBrightness");

            try
            {
                using (var searcher = new ManagementObjectSearcher(managementScope, selectQuery))
                {
                    using (var list = searcher.Get())
                    {
                        if (list.Count > 0)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (ManagementException)
            {
                return false;
            }

            return false;
        }
    }
}
