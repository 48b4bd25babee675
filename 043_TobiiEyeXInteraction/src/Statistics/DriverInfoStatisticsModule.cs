/*
 * Reports driver versions and install dates only when they differ from what was seen on an earlier
 * run. The constructor loads the last-seen values as JSON from persistent user settings. OnStartup
 * compares each installed driver against them, records and updates any change, and SaveData writes
 * the whole state back so the next run compares against it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Castle.Core.Internal;
using Newtonsoft.Json;
using Tobii.EyeX.Interaction.Core.Utils;
using Tobii.EyeX.Interaction.Settings.Configuration;

namespace Tobii.EyeX.Interaction.Statistics;

public class DriverInfoStatisticsModule : StatisticsModuleBase
{
    private readonly IWindowsDriverHelper _windowsDriverHelper;
    private readonly IUserSettings _userSettings;

    private DriverInfoStatisticsData _data;

    public DriverInfoStatisticsModule(IWindowsDriverHelper windowsDriverHelper, IUserSettings userSettings)
    {
        _windowsDriverHelper = windowsDriverHelper;
        _userSettings = userSettings;

        // A missing settings object and an empty string both start from a blank state, so every
        // driver is reported on the first run.
        var driverInfoStatisticsData = _userSettings.PersistentSettings?.DriverInfoStatisticsData;
        
        if (string.IsNullOrEmpty(driverInfoStatisticsData))
        {
            _data = new DriverInfoStatisticsData();
        }
        else
        {
            _data = JsonConvert.DeserializeObject<DriverInfoStatisticsData>(driverInfoStatisticsData);
        }
    }

    /// <summary>
    /// As async void, this returns to its caller at the first await; the comparisons and SaveData
    /// run only when the driver query completes.
    /// </summary>
    public override async void OnStartup()
    {
        var installedDrivers = await _windowsDriverHelper.RetrieveInstalledActiveTobiiDrivers();
        
        foreach (var driverInfo in installedDrivers ?? Enumerable.Empty<WindowsDriverInfo>())
        {
            // Drivers without a version are skipped entirely, including their install-date check.
            if (driverInfo.Version.IsNullOrEmpty())
            {
                continue;
            }

            // Example: a stored entry at 1.0 with 1.1 installed records driver.version with 1.1
            // and stores it, while an unchanged 1.0 records nothing.
            if (!_data.DriverVersions.ContainsKey(driverInfo.DeviceDescription) || driverInfo.Version != _data.DriverVersions[driverInfo.DeviceDescription])
            {
                _data.DriverVersions[driverInfo.DeviceDescription] = driverInfo.Version;
                Record("driver.version", driverInfo.DeviceDescription, driverInfo.Version);
            }

            // Categories are checked in this order, so a description containing both Generic and
            // Extension counts only as generic, and a description matching none records no install
            // date.
            if (driverInfo.DeviceDescription.Contains("Generic"))
            {
                // Invariant culture keeps the stored string comparable across runs whatever the
                // user's locale.
                var currentTime = driverInfo.DriverStoreInstallDate.ToString(CultureInfo.InvariantCulture);
                if (currentTime != _data.GenericDriverInstallDate)
                {
                    _data.GenericDriverInstallDate = currentTime;
                    Record("drivers.generic.installdate", _data.GenericDriverInstallDate);
                }
            }
            else if (driverInfo.DeviceDescription.Contains("Extension"))
            {
                var currentTime = driverInfo.DriverStoreInstallDate.ToString(CultureInfo.InvariantCulture);
                if (currentTime != _data.IsxExtensionDriverInstallDate)
                {
                    _data.IsxExtensionDriverInstallDate = currentTime;
                    Record("drivers.isxextension.installdate", _data.IsxExtensionDriverInstallDate);
                }
            }
            else if (driverInfo.DeviceDescription.Contains("Experience") || driverInfo.DeviceDescription.Contains("Aware"))
            {
                var currentTime = driverInfo.DriverStoreInstallDate.ToString(CultureInfo.InvariantCulture);
                if (currentTime != _data.BaseDriverInstallDate)
                {
                    _data.BaseDriverInstallDate = currentTime;
                    Record("drivers.base.installdate", _data.BaseDriverInstallDate);
                }                
            }
        }

        SaveData();
    }
    
    private void SaveData()
    {
        var serializedData = JsonConvert.SerializeObject(_data);

        if (_userSettings.PersistentSettings != null)
            _userSettings.PersistentSettings.DriverInfoStatisticsData = serializedData;
    }
}

public class DriverInfoStatisticsData
{
    public string GenericDriverInstallDate { get; set; } = string.Empty;
    public string IsxExtensionDriverInstallDate { get; set; } = string.Empty;
    public string BaseDriverInstallDate { get; set; } = string.Empty;
    public Dictionary<string, string> DriverVersions = new Dictionary<string, string>();
}
