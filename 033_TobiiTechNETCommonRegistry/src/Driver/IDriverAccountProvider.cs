/*
 * Defines the known driver account names, the device types and the read-only query surface that
 * DriverAccountProvider fills from the registry. Callers check installed drivers, device types and
 * the combined platform flags through it.
 */
using System.Collections.Generic;

namespace Tobii.Tech.NETCommon.Registry.Driver
{
    public enum DriverAccountName
    {
        tobii,
        moonshot,
        wilburgeneric,
        serenity,
        yamato,
        newbieub40,
        viper,
        firefly,
        veritonz,
        veritonz2,
        lenovoyx80,
        awarergbbetaevaluation,
        StreamEngineTemporary
    }

    /// <summary>
    /// EyeTracker is the value recorded when an installation names no recognisable device.
    /// </summary>
    public enum DeviceType
    {
        EyeTracker,
        Aware,
        AwareRGB,
        Horizon,
        HorizonRGB,
        HorizonLite
    }

    public interface IDriverAccountProvider
    {
        bool IsDriverInstalled(DriverAccountName driver);

        bool IsInstalledOnly(DriverAccountName driver);

        bool IsInstalledOnly(DeviceType deviceType);
        bool IsInstalledOnlyOneOf(params DeviceType[] deviceType);
        bool InstalledDriverStartsWith(string s);
        HashSet<DeviceType> InstalledDeviceTypes { get; }

        bool DeviceDefaultEnabled { get; }
        bool KillOnDisable { get; }
    }
}
