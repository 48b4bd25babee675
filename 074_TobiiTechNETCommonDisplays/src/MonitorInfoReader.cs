/*
 * Builds one MonitorInfo record for each present monitor device that Windows SetupAPI enumerates.
 * GetMonitorInformation opens the device list and reads the active display paths once. For each
 * device it reads the instance id, hardware id and removable flag through the private Try helpers,
 * finds the rotation by matching the instance id against those paths, and asks the injected EDID
 * reader for display data. The device-list handle is shared by all of these calls and is released
 * only after enumeration ends. A failed read of one property is logged and the monitor is still
 * added, but a failure of the whole pass returns null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Tobii.Experience.Logging.Abstractions;
using Tobii.Tech.NETCommon.Interop;

namespace Tobii.Tech.NETCommon.Displays
{
    public class MonitorInfoReader : IMonitorInfoReader
    {
        /// <summary>
        /// Receives the same open device-list handle and device record as the private readers, so
        /// it is only called while the list is alive.
        /// </summary>
        private readonly IEdidDataInfoReader _edidDataInfoReader;

        public MonitorInfoReader(IEdidDataInfoReader edidDataInfoReader)
        {
            _edidDataInfoReader = edidDataInfoReader;
        }

        public MonitorInfo[] GetMonitorInformation()
        {
            // Only monitors currently present are listed; an invalid handle means the device list
            // could not be built, and the caller gets null rather than an empty array.
            var hDevInfo = WinApi.SetupDiGetClassDevs(ref WinApi.GUID_DEVCLASS_MONITOR, 0, IntPtr.Zero, WinApi.DIGCF_PRESENT);
            if (hDevInfo == IntPtr.Zero || hDevInfo == new IntPtr(SetupApiFacade.INVALID_HANDLE_VALUE))
                return null;

            try
            {
                // The active paths are queried once before the loop and reused for every device's
                // rotation lookup.
                var pathsAndModes = PathsAndModes.GetActive(new Ccd());
                var monitorInformation = new List<MonitorInfo>();

                // cbSize must hold the struct's marshalled size before the first enumeration call.
                // The same record is then refilled on each pass.
                var deviceInfoData = new WinApi.SP_DEVINFO_DATA
                {
                    cbSize = Marshal.SizeOf(typeof(WinApi.SP_DEVINFO_DATA))
                };

                // The loop stops when SetupDiEnumDeviceInfo returns false at the first index past
                // the last device; for example, with two monitors it stops after indexes 0 and 1.
                for (var i = 0; WinApi.SetupDiEnumDeviceInfo(hDevInfo, i, ref deviceInfoData); i++)
                {
                    // A failed read is logged but the device is not skipped, so the monitor is
                    // still added with the out value set by the helper.
                    if (!TryGetDeviceInstanceId(hDevInfo, ref deviceInfoData, out var deviceInstance))
                        this.LogWarning("Failed to read device instance id from monitor");

                    if (!TryGetHardwareId(hDevInfo, ref deviceInfoData, out var HardwareId))
                        this.LogWarning("Failed to read hardware id from monitor");

                    if (!TryGetRemovableCapability(hDevInfo, ref deviceInfoData, out var isRemovable))
                        this.LogWarning("Failed to read capability removable from monitor");

                    // Identity is kept when no active path matches the instance id and when the
                    // lookup throws. In the throwing case the failure is logged and the loop goes
                    // on.
                    var monitorRotation = MonitorRotation.Identity;
                    try
                    {
                        var pathIndex = pathsAndModes.FindPathIndexFromMonitorInstanceId(deviceInstance);
                        if (pathIndex != null)
                        {
                            monitorRotation = pathIndex.GetRotation();
                        }
                        else
                        {
                            monitorRotation = MonitorRotation.Identity;
                        }
                    }
                    catch (Exception e)
                    {
                        this.LogWarning("Unable to read monitor's rotation for " + deviceInstance, e);
                    }


                    // deviceInfoData is passed by ref so that the reader works on the device the
                    // loop is currently on, while the handle is still open.
                    var edidDataInfo = _edidDataInfoReader.ReadEdidDataInfo(hDevInfo, ref deviceInfoData);

                    monitorInformation.Add(new MonitorInfo(deviceInstance, HardwareId, isRemovable, monitorRotation, edidDataInfo));
                }

                return monitorInformation.ToArray();
            }
            catch (Exception e)
            {
                // Any failure outside the per-property helpers, including one from the path query
                // or the EDID reader, discards the partial list and returns null.
                this.LogWarning("Failed to read information about monitors ", e);
                return null;
            }
            finally
            {
                // Runs after both the normal return and the caught failure, releasing the list
                // that was opened above.
                WinApi.SetupDiDestroyDeviceInfoList(hDevInfo);
            }
        }

        /// <summary>
        /// Reads SPDRP_CAPABILITIES into an 8-byte unmanaged buffer, reads it as a 64-bit flag
        /// value and tests the Removable bit. If the API call fails, the buffer is freed and the
        /// method reports not removable and returns false.
        /// </summary>
        private static bool TryGetRemovableCapability(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData, out bool isRemovable)
        {
            const int SPDRP_CAPABILITIES = 15;
            const int bufferSize = 8;

            var propertyRegDataType = 1;
            var propertyBuffer = Marshal.AllocHGlobal(bufferSize);
            const int propertyBufferSize = bufferSize;
            var requiredSize = -1;

            if (!WinApi.SetupDiGetDeviceRegistryProperty(hDevInfo,
                                                         ref deviceInfoData,
                                                         SPDRP_CAPABILITIES,
                                                         ref propertyRegDataType,
                                                         propertyBuffer,
                                                         propertyBufferSize,
                                                         ref requiredSize))
            {
                Marshal.FreeHGlobal(propertyBuffer);
                isRemovable = false;
                return false;
            }

            var deviceCapabilities = (WinApi.DeviceCapabilitiesFlags)Marshal.ReadInt64(propertyBuffer);
            isRemovable = (deviceCapabilities & WinApi.DeviceCapabilitiesFlags.Removable) == WinApi.DeviceCapabilitiesFlags.Removable;

            Marshal.FreeHGlobal(propertyBuffer);
            return true;
        }


        /// <summary>
        /// Copies the instance id into a 2048-byte unmanaged buffer and converts it with
        /// PtrToStringAuto, which reads up to the first null character. The finally block frees the
        /// buffer on every path, including exceptions.
        /// </summary>
        private static bool TryGetDeviceInstanceId(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData, out string deviceInstanceId)
        {
            deviceInstanceId = string.Empty;

            var buffer = Marshal.AllocHGlobal(2048);
            try
            {
                var requiredSize = -1;

                if (!WinApi.SetupDiGetDeviceInstanceId(hDevInfo, ref deviceInfoData, buffer, 2048, ref requiredSize))
                {
                    return false;
                }

                deviceInstanceId = Marshal.PtrToStringAuto(buffer);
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


        /// <summary>
        /// Works like the instance-id reader but fetches the hardware-id registry property. That
        /// property is a multi-string, so PtrToStringAuto stops at the first null and returns only
        /// the first id in the list.
        /// </summary>
        private static bool TryGetHardwareId(IntPtr hDevInfo, ref WinApi.SP_DEVINFO_DATA deviceInfoData, out string hardwareId)
        {
            const int SPDRP_HARDWAREID = 1;

            hardwareId = string.Empty;

            var buffer = Marshal.AllocHGlobal(2048);
            try
            {
                var requiredSize = -1;
                var propertyRegDataType = 1;

                if (!WinApi.SetupDiGetDeviceRegistryProperty(hDevInfo, ref deviceInfoData, SPDRP_HARDWAREID, ref propertyRegDataType, buffer, 2048, ref requiredSize))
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
}
