/*
 * Records the installed device types once at startup as a single comma-joined string.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Registry.Driver;

namespace Tobii.EyeX.Interaction.Statistics;

public class DeviceTypeStatisticsModule : StatisticsModuleBase
{
    private readonly IDriverAccountProvider _driverAccountProvider;

    public DeviceTypeStatisticsModule(IDriverAccountProvider driverAccountProvider)
    {
        _driverAccountProvider = driverAccountProvider;
    }

    public override void OnStartup()
    {
        var deviceTypes = _driverAccountProvider.InstalledDeviceTypes;
        
        // A null set becomes an empty set, so the record is still made, with an empty string.
        Record("driver.devicetype", string.Join(",", deviceTypes ?? new HashSet<DeviceType>()));
    }
}
