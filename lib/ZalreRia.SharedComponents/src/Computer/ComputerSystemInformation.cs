namespace ZalreRia.SharedComponents.Computer
{
    using System;
    using System.Linq;
    using System.Management;
    using Logging;

    /// <summary>
    /// What WMI (Win32_ComputerSystem) reports about this computer. Where WMI cannot be read, the
    /// computer matches nothing.
    /// </summary>
    internal static class ComputerSystemInformation
    {
        private const string TobiiManufacturer = "Tobii";
        private const ushort MobileSystemType = 2;

        private static readonly Lazy<ComputerSystemRecord> Record = new Lazy<ComputerSystemRecord>(Read);

        public static bool Is(ComputerSystem system)
        {
            var record = Record.Value;
            switch (system)
            {
                case ComputerSystem.Laptop:
                    return record.SystemType == MobileSystemType;
                case ComputerSystem.OemTobii:
                    return IsTobii(record);
                case ComputerSystem.TableBook105C:
                    return Normalize(record.Model) == Normalize(system.ToString());
                default:
                    return false;
            }
        }

        public static bool Is(DeviceType deviceType)
        {
            var record = Record.Value;
            return IsTobii(record) && Normalize(record.Model).Contains(Normalize(deviceType.ToString()));
        }

        /// <summary>
        /// A Tobii OEM deployment: the OEM strings of the system name Tobii.
        /// </summary>
        public static bool IsOemDeployment()
        {
            return Record.Value.OemStrings.Any(oemString => oemString.StartsWith(TobiiManufacturer, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsTobii(ComputerSystemRecord record)
        {
            return record.Manufacturer.StartsWith(TobiiManufacturer, StringComparison.OrdinalIgnoreCase);
        }

        private static string Normalize(string name)
        {
            return new string(name.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
        }

        private static ComputerSystemRecord Read()
        {
            var record = new ComputerSystemRecord();
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Manufacturer, Model, PCSystemType, OEMStringArray FROM Win32_ComputerSystem"))
                {
                    foreach (var system in searcher.Get())
                    {
                        record.Manufacturer = system["Manufacturer"] as string ?? string.Empty;
                        record.Model = system["Model"] as string ?? string.Empty;
                        record.SystemType = system["PCSystemType"] as ushort? ?? 0;
                        record.OemStrings = system["OEMStringArray"] as string[] ?? new string[0];
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warn("Could not read the computer system from WMI.", e);
            }

            return record;
        }

        private class ComputerSystemRecord
        {
            public string Manufacturer = string.Empty;
            public string Model = string.Empty;
            public ushort SystemType;
            public string[] OemStrings = new string[0];
        }
    }
}
