/*
 * Records the installed device types at startup as one comma-joined string. If the provider
 * returns a null set, an empty set is joined instead, so the record holds an empty string rather
 * than failing.
 */
using System.Collections.Generic;
using Tobii.Tech.NETCommon.Registry.Driver;

namespace Tobii.EyeX.Interaction.Statistics.Modules
{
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
            Record(StatisticsKeys.DeviceType, string.Join(",", deviceTypes ?? new HashSet<DeviceType>()));
        }
    }
}
