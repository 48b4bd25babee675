/*
 * Answers one hardware or environment query per key, using Environment, WMI, ComputerInfo and
 * culture data. Detect wraps each query, so any exception becomes a logged warning plus an "ERROR:
 * " string. Callers therefore receive a string or null rather than an exception.
 */
using System;
using System.Globalization;
using Tobii.Statistics.Client.Common.Infrastructure;
using System.Management;
using Microsoft.VisualBasic.Devices;

namespace Tobii.Statistics.Client.Utils.Hardware.Win32
{
    public class HardwareInformationWin32 : IHardwareInformation
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Created on first use by a memory or OS key and then shared by later calls.
        /// </summary>
        private readonly System.Lazy<ComputerInfo> _computerInfo = new System.Lazy<ComputerInfo>(()=>new ComputerInfo());

        public HardwareInformationWin32(ILogger logger)
        {
            _logger = logger;
        }

        public string Detect(HardwareInformationKey key)
        {
            try
            {
                return UnsafeDetect(key);
            }
            catch(Exception e)
            {
                _logger.Warning(e.ToString());
                return "ERROR: " + e.Message;
            }
        }

        private string UnsafeDetect(HardwareInformationKey key)
        {
            switch (key)
            {
                case HardwareInformationKey.NumCPUCores:
                    return Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture);
                case HardwareInformationKey.CPUSpeedMHz:
                    // Returns the first processor's MaxClockSpeed in MHz from WMI; with no result
                    // rows the loop ends, break leaves the switch and null is returned.
                    using (var mosProcessor = new ManagementObjectSearcher("select MaxClockSpeed from Win32_Processor"))
                    using (var results = mosProcessor.Get())
                    {
                        foreach (ManagementBaseObject info in results)
                        {
                            // The object is disposed on leaving this block, including on the
                            // return.
                            using (info)
                            {
                                return info["MaxClockSpeed"].ToString();
                            }
                        }
                    }
                    break;

                case HardwareInformationKey.DotNETVersion:
                    return Environment.Version.ToString();

                case HardwareInformationKey.OSBitness:
                    return Environment.Is64BitOperatingSystem ? "x64" : "x32";

                case HardwareInformationKey.ProcessBitness:
                    return Environment.Is64BitProcess ? "x64" : "x32";

                case HardwareInformationKey.Memory:
                    // TotalPhysicalMemory is in bytes; invariant culture keeps the digits
                    // unseparated.
                    return _computerInfo.Value.TotalPhysicalMemory.ToString(CultureInfo.InvariantCulture);

                case HardwareInformationKey.OSFullName:
                    return _computerInfo.Value.OSFullName;

                case HardwareInformationKey.OSVersion:
                    return _computerInfo.Value.OSVersion;

                case HardwareInformationKey.Region:
                    // Region is lowercased explicitly, e.g. "se"; language comes from the
                    // installed UI culture rather than the current user's.
                    return System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower();

                case HardwareInformationKey.Language:
                    return System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;

                case HardwareInformationKey.KeyboardLayoutID:
                    return System.Globalization.CultureInfo.InstalledUICulture.KeyboardLayoutId.ToString(CultureInfo.InvariantCulture);

                // Keys without a case here yield null.
                default:
                    return null;
            }

            return null;
        }
    }
}
