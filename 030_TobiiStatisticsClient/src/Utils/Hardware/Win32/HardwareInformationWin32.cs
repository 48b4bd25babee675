/*
 * Answers one hardware or system query per key from the runtime, WMI and the Visual Basic
 * ComputerInfo class. Detect wraps the switch so that any exception is logged and turned into an
 * "ERROR: " string. Unknown keys give null.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using Microsoft.VisualBasic.Devices;
using Tobii.Statistics.Client.Common.Infrastructure;

namespace Tobii.Statistics.Client.Utils.Hardware.Win32
{
    public class HardwareInformationWin32 : IHardwareInformation
    {
        private readonly ILogger _logger;
        /// <summary>
        /// ComputerInfo is built only on the first memory or OS name/version query, and then
        /// reused.
        /// </summary>
        private readonly Lazy<ComputerInfo> _computerInfo = new Lazy<ComputerInfo>(() => new ComputerInfo());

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
            catch (Exception e)
            {
                _logger.Warning(e.ToString());
                return "ERROR: " + e.Message;
            }
        }

        private string UnsafeDetect(HardwareInformationKey key)
        {
            switch (key)
            {
                case HardwareInformationKey.Cores:
                    return Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture);
                case HardwareInformationKey.Frequency:
                    // Only the first processor WMI reports is read, and with none the key yields
                    // null. Each result object and the collection are disposed.
                    using (var searcher = new ManagementObjectSearcher("select MaxClockSpeed from Win32_Processor"))
                    using (var results = searcher.Get())
                    {
                        foreach (var item in results)
                        {
                            using (item)
                            {
                                // MaxClockSpeed is in megahertz, so a 3.4 GHz part reports 3400.
                                return item["MaxClockSpeed"].ToString();
                            }
                        }
                    }
                    return null;
                case HardwareInformationKey.Runtime:
                    return Environment.Version.ToString();
                case HardwareInformationKey.OsArch:
                    // Describes the operating system, which can be 64-bit while this process runs
                    // as 32-bit; ProcessArch below reports the process.
                    if (!Environment.Is64BitOperatingSystem)
                        return "x32";
                    return "x64";
                case HardwareInformationKey.ProcessArch:
                    if (!Environment.Is64BitProcess)
                        return "x32";
                    return "x64";
                case HardwareInformationKey.Memory:
                    return _computerInfo.Value.TotalPhysicalMemory.ToString(CultureInfo.InvariantCulture);
                case HardwareInformationKey.OsName:
                    return _computerInfo.Value.OSFullName;
                case HardwareInformationKey.OsVersion:
                    return _computerInfo.Value.OSVersion;
                case HardwareInformationKey.Locale:
                    // Region and language are lower-case two-letter ISO codes. Region follows the
                    // current region settings, and language follows the installed UI culture.
                    return RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower();
                case HardwareInformationKey.Language:
                    return CultureInfo.InstalledUICulture.TwoLetterISOLanguageName;
                case HardwareInformationKey.KeyboardLayoutId:
                    // Keyboard layout id of the installed UI culture, formatted as a decimal
                    // string in the invariant culture.
                    return CultureInfo.InstalledUICulture.KeyboardLayoutId.ToString(CultureInfo.InvariantCulture);
                default:
                    return null;
            }
        }
    }
}
