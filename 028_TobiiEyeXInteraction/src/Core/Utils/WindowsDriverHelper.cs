/*
 * Collects the signed PnP drivers of one fixed provider through WMI on a thread-pool task, then
 * attaches the install date of each driver's associated files. The first query builds the list.
 * Only if that list is non-empty is the driver-to-file association query scanned: each entry is
 * matched to a driver by device ID, and its file is looked up in CIM_DataFile for a date. Any
 * exception is logged, and the drivers collected so far are returned.
 */
using System;
using System.Management;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Interop;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    class WindowsDriverHelper : IWindowsDriverHelper
    {
        public Task<List<WindowsDriverInfo>> RetrieveInstalledActiveTobiiDrivers()
        {
            return Task.Run(() =>
            {
                List<WindowsDriverInfo> driversInfo = new List<WindowsDriverInfo>();
                try
                {
                    using (ManagementObjectSearcher winDriverQuery = new ManagementObjectSearcher("Select * from Win32_PnPSignedDriver WHERE DriverProviderName = 'Tobii AB'"))
                    {
                        foreach (ManagementObject managementObject in winDriverQuery.Get())
                        {
                            if (managementObject != null)
                            {
                                driversInfo.Add(new WindowsDriverInfo(
                                    managementObject["Description"].ToString(),
                                    managementObject["DeviceID"].ToString(),
                                    managementObject["DriverVersion"].ToString()));
                            }
                        }
                    }
                   
                    if (driversInfo.Count > 0)
                    {
                        using (ManagementObjectSearcher winDriverPackageQuerry = new ManagementObjectSearcher("Select * from Win32_PNPSignedDriverCIMDataFile"))
                        {
                            foreach (ManagementObject managementObject in winDriverPackageQuerry.Get())
                            {
                                if (managementObject != null)
                                {
                                    // Takes the text after the first '=' in the WMI object path,
                                    // then strips quotes and collapses doubled backslashes. For
                                    // example, Class.DeviceID="A\\B" becomes A\B, which is
                                    // comparable to the plain DeviceId values.
                                    string deviceId = new ManagementPath((string)managementObject["Antecedent"]).ToString().Split('=')[1];
                                    string deviceIdTrimmed = deviceId.Replace("\"", string.Empty).Replace("\\\\", "\\");

                                    // Matching uses Contains, so the first driver whose DeviceId
                                    // includes the trimmed ID is chosen.
                                    WindowsDriverInfo driverInfo = driversInfo.Find(i => i.DeviceId.Contains(deviceIdTrimmed));
                                    if (driverInfo != null)
                                    {
                                        // This value keeps its quotes, so it drops straight into
                                        // the WHERE clause below as a string literal.
                                        string driversPackage = new ManagementPath((string)managementObject["Dependent"]).ToString().Split('=')[1];

                                        using (ManagementObjectSearcher driverPackageSearcher = new ManagementObjectSearcher(@"ROOT\CIMV2", "Select * from CIM_DataFile WHERE Name=" + driversPackage))
                                        {
                                            foreach (ManagementObject searchProperties in driverPackageSearcher.Get())
                                            {
                                                // If several files match, the last one read sets the
                                                // date. Drivers without any match keep the default
                                                // DateTime.
                                                driverInfo.DriverStoreInstallDate = ManagementDateTimeConverter.ToDateTime(searchProperties["InstallDate"].ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    this.LogInfo($"WindowsDriverHelper: caught exception - {e}");
                }
                return driversInfo;
            });
        }
    }
}
