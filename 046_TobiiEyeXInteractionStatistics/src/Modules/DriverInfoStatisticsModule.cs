/*
 * Records driver versions and install dates only when they differ from what an earlier run saved.
 * The constructor loads the last-seen values as JSON from persistent user settings. OnStartup
 * enumerates active drivers, compares each against that state, records the differences and updates
 * the state. SaveData then writes the state back as JSON. Because OnStartup is async void, its
 * caller cannot await it, so records appear only after the enumeration completes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.Core.Internal;
using Newtonsoft.Json;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Statistics.Modules
{
    public class DriverInfoStatisticsModule : StatisticsModuleBase
    {
        private readonly IWindowsDriverHelper _windowsDriverHelper;
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// Last-seen versions and dates: loaded in the constructor and rewritten by SaveData after
        /// each successful enumeration.
        /// </summary>
        private DriverInfoStatisticsData _data;

        public DriverInfoStatisticsModule(IWindowsDriverHelper windowsDriverHelper, IUserSettings userSettings)
        {
            _windowsDriverHelper = windowsDriverHelper;
            _userSettings = userSettings;
            
            var driverInfoStatisticsDataString = _userSettings.PersistentSettings?.DriverInfoStatisticsData;
            // Settings that are null, or data that is null or empty, start a fresh state. Every
            // driver with a version then counts as new and is recorded.
            if (string.IsNullOrEmpty(driverInfoStatisticsDataString))
            {
                _data = new DriverInfoStatisticsData();
            }
            else
            {
                _data = JsonConvert.DeserializeObject<DriverInfoStatisticsData>(driverInfoStatisticsDataString);
            }
            
        }

        public override async void OnStartup()
        {
            IEnumerable<WindowsDriverInfo> installedDrivers;
            try
            {
                installedDrivers = await _windowsDriverHelper.RetrieveInstalledActiveTobiiDrivers();
            }
            catch (Exception)
            {
                // Driver enumeration can fail on some machines; nothing is recorded or saved on that run.
                return;
            }

            foreach (var tobiiDriver in installedDrivers ?? Enumerable.Empty<WindowsDriverInfo>())
            {
                // Drivers without a version are skipped entirely, install dates included.
                if (!tobiiDriver.Version.IsNullOrEmpty())
                {
                    // Keyed by device description. Either a new description or a changed version
                    // updates the map and records the description with its version. Example: saved
                    // "X" maps to "1.0"; finding "1.1" records it, while finding "1.0" again
                    // records nothing.
                    if (!_data.DriverVersions.ContainsKey(tobiiDriver.DeviceDescription) ||
                        tobiiDriver.Version != _data.DriverVersions[tobiiDriver.DeviceDescription])
                    {
                        _data.DriverVersions[tobiiDriver.DeviceDescription] = tobiiDriver.Version;
                        Record(StatisticsKeys.DriverVersion, tobiiDriver.DeviceDescription, tobiiDriver.Version);
                    }

                    // Contains is case-sensitive. A description containing "Generic" takes this
                    // branch even if it also contains "Experience" or "Aware". Only one date is
                    // saved per category, so with several matching drivers the last one enumerated
                    // is kept, and each differing date along the way is recorded.
                    if (tobiiDriver.DeviceDescription.Contains("Generic"))
                    {
                        // Invariant culture keeps the stored string independent of the user's
                        // locale, so comparisons with the saved value stay stable.
                        var driverDate = tobiiDriver.DriverStoreInstallDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        if (driverDate != _data.GenericDriverInstallDate)
                        {
                            _data.GenericDriverInstallDate = driverDate;
                            Record(StatisticsKeys.GenericDriverInstallDate, _data.GenericDriverInstallDate);
                        }
                    }
                    else if (tobiiDriver.DeviceDescription.Contains("Experience") ||
                             tobiiDriver.DeviceDescription.Contains("Aware"))
                    {
                        var driverDate = tobiiDriver.DriverStoreInstallDate.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        if (driverDate != _data.BaseDriverInstallDate)
                        {
                            _data.BaseDriverInstallDate = driverDate;
                            Record(StatisticsKeys.BaseDriverInstallDate, _data.BaseDriverInstallDate);
                        }
                    }
                }
            }
            
            // Runs even when nothing changed, rewriting the same JSON.
            SaveData();
        }

        /// <summary>
        /// With null persistent settings the JSON is dropped, and the constructor of the next run
        /// again finds no saved state.
        /// </summary>
        private void SaveData()
        {
            string driverInfoStatisticsDataString = JsonConvert.SerializeObject(_data);
            if (_userSettings.PersistentSettings != null)
            {
                _userSettings.PersistentSettings.DriverInfoStatisticsData = driverInfoStatisticsDataString;
            }
        }
    }

    /// <summary>
    /// Serialized with Newtonsoft.Json, which includes the public DriverVersions field as well as
    /// the two properties.
    /// </summary>
    public class DriverInfoStatisticsData
    {
        public string GenericDriverInstallDate { get; set; } = string.Empty;
        public string BaseDriverInstallDate { get; set; } = string.Empty;
        public Dictionary<string, string> DriverVersions = new Dictionary<string, string>();
    }
}
