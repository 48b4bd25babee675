/*
 * Enumerates present monitor devices through the Windows SetupAPI and gathers each one's device
 * instance id, hardware id, removable capability and EDID data into a MonitorInfo record.
 * MonitorInfoReader opens one device information list and walks it by index. It fills each record
 * through the Try helpers and EdidDataInfoReader, then destroys the list. MonitorAnalyser runs
 * that reader with a FileReporter created for MonitorAnalysis.txt and logs the text of every
 * record there. HawkMonitorAnalyser uses the same reader for its serial number check.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Tobii.EyeX.Troubleshoot.NativeWinApi;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers;
using Tobii.EyeX.Troubleshoot.Scanning.Analysers.Interfaces;
using Tobii.EyeX.Troubleshoot.Scanning.Helpers;
using Tobii.EyeX.Troubleshoot.Scanning.Logging;
using Tobii.EyeX.Troubleshoot.Utils;

namespace Tobii.EyeX.Troubleshoot.Monitor
{
    /// <summary>
    /// A field whose read failed keeps its default: null for the id strings and false for
    /// IsRemovable.
    /// </summary>
    public class MonitorInfo
    {
        public string DeviceInstanceId { get; set; }

        public string HardwareId { get; set; }

        public bool IsRemovable { get; set; }

        public EdidDataInfo EdidDataInfo { get; set; }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(string.Format("Device instance id: {0}", DeviceInstanceId));
            builder.AppendLine(string.Format("Hardware id: {0}", HardwareId));
            builder.AppendLine(string.Format("Is removable: {0}", IsRemovable));
            // EdidDataInfo must be non-null here, since calling ToString on a null reference
            // throws.
            builder.AppendLine(EdidDataInfo.ToString());

            return builder.ToString();
        }
    }

    public static class MonitorInfoReader
    {
        /// <summary>
        /// Returns one MonitorInfo per present monitor, or an empty list when there are none. It
        /// returns null when the list handle is invalid or enumeration throws. Per-field read
        /// failures only send warnings to reporter, and the monitor is still added.
        /// </summary>
        public static List<MonitorInfo> GetMonitorInformation(IReporter reporter, ScanningSteps scanningStep)
        {
            // Get list of monitors (present devices only)
            IntPtr deviceInfoList = WinApi.SetupDiGetClassDevs(ref WinApi.GUID_DEVCLASS_MONITOR, 0, IntPtr.Zero, 2);

            // Invalid handle returned
            if (deviceInfoList == IntPtr.Zero || deviceInfoList == new IntPtr(WinApi.INVALID_HANDLE_VALUE))
                return null;
            
            // Once the handle is valid, the finally destroys the device information list on every
            // exit, including the null return from the catch.
            try
            {
                List<MonitorInfo> monitorInfoList = new List<MonitorInfo>();

                WinApi.SP_DEVINFO_DATA deviceInfoData = new WinApi.SP_DEVINFO_DATA();
                // SetupAPI checks cbSize against the struct size, so the calls that take
                // deviceInfoData fail unless it is set first.
                deviceInfoData.cbSize = Marshal.SizeOf(deviceInfoData);

                // Loop trough all devices in query result 
                for (int deviceNumber = 0; WinApi.SetupDiEnumDeviceInfo(deviceInfoList, deviceNumber, ref deviceInfoData); deviceNumber++)
                {
                    // The loop above stops at the first index for which SetupDiEnumDeviceInfo
                    // returns false: with two monitors, indices 0 and 1 fill records and index 2
                    // ends the loop.
                    MonitorInfo monitorInfo = new MonitorInfo();

                    // Get device instance id
                    string deviceInstanceId;
                    if (!TryGetDeviceInstanceId(deviceInfoList, ref deviceInfoData, out deviceInstanceId))
                    {
                        reporter.ReportProgress(new ProgressInfo(scanningStep, ProgressInfoType.Warning, "Failed to read device instance id from monitor" , null));
                    }
                    else
                    {
                        monitorInfo.DeviceInstanceId = deviceInstanceId;
                    }

                    // Get hardware id
                    string hardwareId;
                    if (!TryGetHardwareId(deviceInfoList, ref deviceInfoData, out hardwareId))
                    {
                        reporter.ReportProgress(new ProgressInfo(scanningStep, ProgressInfoType.Warning, "Failed to read hardware id from monitor", null));
                    }
                    else
                    {
                        monitorInfo.HardwareId = hardwareId;
                    }

                    // Get removable capability
                    bool removable;
                    if (!TryGetRemovableCapability(deviceInfoList, ref deviceInfoData, out removable))
                    {
                        reporter.ReportProgress(new ProgressInfo(scanningStep, ProgressInfoType.Warning, "Failed to read capability removable from monitor", null));
                    }
                    else
                    {
                        monitorInfo.IsRemovable = removable;
                    }

                    // Get EDID data information
                    monitorInfo.EdidDataInfo = EdidDataInfoReader.ReadEdidDataInfo(deviceInfoList, ref deviceInfoData, reporter);
                    monitorInfoList.Add(monitorInfo);
                }

                return monitorInfoList;
            }
            catch (Exception e)
            {
                // The exception travels with the warning, and any records collected so far are
                // dropped because null is returned.
                reporter.ReportProgress(new ProgressInfo(scanningStep, ProgressInfoType.Warning, "Failed to read information about monitors ", e));
                return null;
            }
            finally
            {
                WinApi.SetupDiDestroyDeviceInfoList(deviceInfoList);
            }                      
        }
        
        /// <summary>
        /// Reads the capabilities property into an 8-byte unmanaged buffer and masks out the
        /// Removable flag. A failed property read frees the buffer and returns false with
        /// isRemovable set to false.
        /// </summary>
        private static bool TryGetRemovableCapability(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData, out bool isRemovable)
        {
            const int SPDRP_CAPABILITIES = (0x0000000F);  // Capabilities (DWORD)
            int propRegDataType = 1;
            var buffer = Marshal.AllocHGlobal(8);
            int bufferSize = 8;
            int propertyRegDataType = -1; // Type of the property if you do not want to have it, this value can be -1
            if (!WinApi.SetupDiGetDeviceRegistryProperty(hDevInfo, ref deviceInfoData, SPDRP_CAPABILITIES, ref propRegDataType, buffer, bufferSize, ref propertyRegDataType))
            {
                Marshal.FreeHGlobal(buffer);
                isRemovable = false;
                return false;
            }

            // ReadInt64 spans the whole buffer, and the int cast keeps only the low 32 bits, which
            // on little-endian Windows are the four bytes of the DWORD property.
            var capabilities = (WinApi.DeviceCapabilitiesFlags)(int)Marshal.ReadInt64(buffer);
            isRemovable = ((int) capabilities & (int) WinApi.DeviceCapabilitiesFlags.Removable) ==
                          (int) WinApi.DeviceCapabilitiesFlags.Removable;
            Marshal.FreeHGlobal(buffer);
            return true;
        }

        /// <summary>
        /// Copies the instance id into a 2048-byte unmanaged buffer and converts it to a managed
        /// string. The finally frees the buffer on success, failure and exception alike.
        /// </summary>
        private static bool TryGetDeviceInstanceId(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData, out string deviceInstanceId)
        {
            deviceInstanceId = string.Empty;
            const int bufferSize = 2048;
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);

            try
            {
                int requiredSize = -1;
                if (!WinApi.SetupDiGetDeviceInstanceId(hDevInfo, ref deviceInfoData,
                    buffer, bufferSize, ref requiredSize))
                {
                    return false;
                }

                deviceInstanceId = Marshal.PtrToStringAuto(buffer);
                return true;
            }
            catch (Exception )
            {
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>
        /// Hardware ID is a REG_MULTI_SZ list, and PtrToStringAuto stops at the first null
        /// terminator, so only the first id in that list is returned.
        /// </summary>
        private static bool TryGetHardwareId(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData, out string hardwareId)
        {
            hardwareId = string.Empty;
            const int bufferSize = 2048;
            IntPtr buffer = Marshal.AllocHGlobal(bufferSize);

            try
            {
                const int spdrpHardwareId = 0x00000001; // Hardware ID (REG_MULTI_SZ)
                int requiredSize = -1;
                int propRegDataType = 1;

                if (!WinApi.SetupDiGetDeviceRegistryProperty(hDevInfo, ref deviceInfoData, spdrpHardwareId,
                    ref propRegDataType, buffer, bufferSize, ref requiredSize))
                {
                    return false;
                }

                hardwareId = Marshal.PtrToStringAuto(buffer);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }

    /// <summary>
    /// Produces a report file rather than a pass or fail verdict, because Passed is not assigned
    /// anywhere in this class.
    /// </summary>
    public class MonitorAnalyser : ComponentAnalyserBase, IMonitorAnalyser
    {
        /// <summary>
        /// The same name is given to the FileReporter and quoted in the Done message, so the
        /// message points at the file that was written.
        /// </summary>
        private string _fileName = "MonitorAnalysis.txt";

        /// <summary>
        /// The component id
        /// </summary>
        public override ComponentId ComponentId
        {
            get { return ComponentId.Monitor; }
        }

        public override ScanningSteps ScanningStep
        {
            get { return ScanningSteps.PerformMonitorAnalysis; }
        }

        protected override void RunAnalysis(CancellationToken cancellationToken)
        {
            // Notify analysis started
            ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Start, "Monitor analysis started", null));

            // The file reporter, not this analyser, is handed to MonitorInfoReader, so per-monitor
            // read warnings go to it instead of to this step's progress events.
            FileReporter reporter = new FileReporter(_fileName);

            try
            {
                var monitorInformation = MonitorInfoReader.GetMonitorInformation(reporter, ScanningStep);

                if (monitorInformation == null || !monitorInformation.Any())
                {
                    reporter.ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Warning,"No monitors found.", null));
                    // Returning here still runs the finally, so the warning reaches the file, but
                    // the Done report below is skipped.
                    return;
                }

                reporter.AppendLogLine("Found the following available monitors: ");
                foreach (MonitorInfo monitor in monitorInformation)
                {
                    reporter.AppendLogLine(string.Empty);
                    reporter.AppendLogLine(monitor.ToString());
                    reporter.AppendLogLine("************************************************************************************");
                    reporter.AppendLogLine(string.Empty);
                }
            }
            catch (Exception)
            {
                // Unlike the empty case, a caught exception falls through, so Done is still
                // reported after the file is written.
                ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Error, "An error occurred during monitor analysis", null));
            }
            finally
            {
                reporter.WriteToFile(); // This should always be the last thing in analysis even if we run canceled or have a fatal error.
            }

            // Notify analysis is done
            ReportProgress(new ProgressInfo(ScanningStep, ProgressInfoType.Done, string.Format("Result of monitor analyse can be found in {0}", _fileName), null));
        }
    }
}
