/*
 * Queries WMI on a worker task for signed PnP drivers with the provider name in the query, then
 * fills in their install dates. The first stage builds the list with description, device id,
 * version and a default date. The second stage runs only when the list is not empty. It walks the
 * driver-to-file associations and matches each association's device id to a list entry. For a
 * match, it reads InstallDate from the CIM_DataFile named by the association. Any exception is
 * logged and the list gathered so far is returned, so entries may keep the default date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using Tobii.Tech.NETCommon.Logging;

namespace Tobii.EyeX.Interaction.Core.Utils
{
    internal class WindowsDriverHelper : IWindowsDriverHelper
    {
        /// <summary>
        /// The exceptions inside the task are caught, so WMI failures give a partial or empty list
        /// instead of a faulted task.
        /// </summary>
        public Task<List<WindowsDriverInfo>> RetrieveInstalledActiveTobiiDrivers()
        {
            return Task.Run(() =>
            {
                var driverInfoList = new List<WindowsDriverInfo>();
                try
                {
                    // Step 1: Get Tobii driver details from Win32_PnPSignedDriver information
                    using (var searcher = new ManagementObjectSearcher(
                        "Select * from Win32_PnPSignedDriver WHERE DriverProviderName = 'Tobii AB'"))
                    {
                        foreach (ManagementObject managementObject in searcher.Get())
                        {
                            if (managementObject != null)
                            {
                                // new DateTime() is DateTime.MinValue, a placeholder until the
                                // second stage finds a file date.
                                driverInfoList.Add(new WindowsDriverInfo(
                                    managementObject["Description"].ToString(), 
                                    managementObject["DeviceID"].ToString(),
                                    managementObject["DriverVersion"].ToString(),
                                    new DateTime()));
                            }
                        }
                    }

                    // Step 2: Tobii driver found, retrieve install timestamp for each driver 
                    if (driverInfoList.Count > 0)
                    {
                        using (var searcher =
                            new ManagementObjectSearcher("Select * from Win32_PNPSignedDriverCIMDataFile"))
                        {
                            foreach (ManagementObject managementObject in searcher.Get())
                            {
                                if (managementObject != null)
                                {
                                    var deviceIdPath = new ManagementPath((string) managementObject["Antecedent"]).ToString();
                                    // The path string has the form Class.Key="value"; the part
                                    // after '=' is the quoted key value, with backslashes doubled
                                    // as WMI path escaping.
                                    var deviceIdUriPart = deviceIdPath.Split('=')[1];
                                    // Removing the quotes and collapsing the doubled backslashes
                                    // gives the raw device id to match against the stored ones.
                                    var deviceIdTrimmed = deviceIdUriPart.Replace("\"", String.Empty).Replace("\\\\", @"\");
                                    // This is a substring match, and the first entry whose
                                    // DeviceId contains the id wins; files of other drivers find
                                    // no entry and are skipped.
                                    var driverInfo = driverInfoList.Find(i => i.DeviceId.Contains(deviceIdTrimmed));
                                    if (driverInfo != null)
                                    {
                                        var driverPropertiesPath = new ManagementPath((string) managementObject["Dependent"]).ToString();
                                        // The value keeps its quotes and escaped backslashes, so
                                        // it can go straight into the WHERE clause as a WQL string
                                        // literal.
                                        var fileDownloadLocationPath = driverPropertiesPath.Split('=')[1];
                                        using (var cimSearcher = new ManagementObjectSearcher("ROOT\\CIMV2",
                                            "Select * from CIM_DataFile WHERE Name=" + fileDownloadLocationPath))
                                        {
                                            foreach (ManagementObject cimManagementObject in cimSearcher.Get())
                                            {
                                                // A driver usually has several files, and each match
                                                // overwrites the date, so the last file returned
                                                // sets it. ManagementDateTimeConverter parses the
                                                // DMTF date text WMI returns.
                                                driverInfo.DriverStoreInstallDate =
                                                    ManagementDateTimeConverter.ToDateTime(
                                                        cimManagementObject["InstallDate"].ToString());
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    this.LogInfo($"WindowsDriverHelper: caught exception - {e}");
                }

                return driverInfoList;
            });
        }
    }

    /// <summary>
    /// Holds one driver's details; only the install date is settable, so the second lookup stage
    /// can fill it in after creation.
    /// </summary>
    public class WindowsDriverInfo
    {
        /// <summary>
        /// Every argument is optional, so an instance can be created with empty strings and
        /// DateTime.MinValue.
        /// </summary>
        public WindowsDriverInfo(string deviceDescription = "", string deviceId = "", string version = "", DateTime installTime = new DateTime())
        {
            DeviceDescription = deviceDescription;
            DeviceId = deviceId;
            Version = version;
            DriverStoreInstallDate = installTime;
        }

        public string DeviceDescription { get; }
        public string Version { get; }
        public string DeviceId { get; }
        public DateTime DriverStoreInstallDate { get; set; }
    }
}
