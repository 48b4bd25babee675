/*
 * Builds a picture of the installed Tobii drivers from the registry, reading once in the
 * constructor. The registry helper is pointed at HKLM SYSTEM\CurrentControlSet\Services. Each
 * Tobii service subkey adds its Account value to the driver sets, its PlatformSettings device
 * value to the device-type set, and folds its DeviceDefaultEnabled and KillOnDisable flags into
 * the provider-wide flags. All query methods then answer from these cached sets. The extension
 * class groups device types into product-family checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Tobii.Experience.Logging.Abstractions;

namespace Tobii.Tech.NETCommon.Registry.Driver
{
    public class DriverAccountProvider : IDriverAccountProvider
    {
        private readonly IRegistryHelper _registryHelper;
        /// <summary>
        /// Starts true and is ANDed across installations, so one parseable "false" makes it false.
        /// Missing or unparseable values leave it unchanged.
        /// </summary>
        public bool DeviceDefaultEnabled { get; private set; } = true;
        /// <summary>
        /// Starts false and is ORed across installations, so one parseable "true" is enough to set
        /// it.
        /// </summary>
        public bool KillOnDisable { get; private set; }

        private readonly HashSet<DriverAccountName> _installedDrivers = new HashSet<DriverAccountName>();
        /// <summary>
        /// Holds every non-blank Account value in lower case, including names that match no
        /// DriverAccountName member.
        /// </summary>
        private readonly HashSet<string> _installedDriverStrings = new HashSet<string>();

        public HashSet<DeviceType> InstalledDeviceTypes
        {
            get { return _installedDeviceTypes; }
        }

        /// <summary>
        /// Lowercases the prefix to match the stored strings. A null argument throws.
        /// </summary>
        public bool InstalledDriverStartsWith(string s) =>
            _installedDriverStrings.Any(x => x.StartsWith(s.ToLowerInvariant()));

        private readonly HashSet<DeviceType> _installedDeviceTypes = new HashSet<DeviceType>();

        public DriverAccountProvider(IRegistryHelper registryHelper)
        {
            _registryHelper = registryHelper;
            // Sets the base key before Subkey, and both before ExtractDriverInformation, because
            // ReadNestedKey and GetAllSubkeysNamesForTobii read relative to this helper state.
            _registryHelper.SetBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
            _registryHelper.Subkey = @"SYSTEM\CurrentControlSet\Services";

            ExtractDriverInformation();

            // If nothing parsed or the read failed, the provider assumes tobii. The device-type
            // set is not given a matching default and can stay empty.
            if (!_installedDrivers.Any()) _installedDrivers.Add(DriverAccountName.tobii);
        }

        public bool IsDriverInstalled(DriverAccountName driver) => _installedDrivers.Contains(driver);
        /// <summary>
        /// With Accounts "Tobii" and "Viper", the set is {tobii, viper}, so IsInstalledOnly(tobii)
        /// returns false.
        /// </summary>
        public bool IsInstalledOnly(DriverAccountName driver) => _installedDrivers.Count == 1 && _installedDrivers.Contains(driver);
        public bool IsInstalledOnly(DeviceType device) => _installedDeviceTypes.Count == 1 && _installedDeviceTypes.Contains(device);
        public bool IsInstalledOnlyOneOf(params DeviceType[] deviceType) =>
            _installedDeviceTypes.Count == 1 && deviceType.Contains(_installedDeviceTypes.Single());

        private void ExtractDriverInformation()
        {
            try
            {
                foreach (var installation in _registryHelper.GetAllSubkeysNamesForTobii())
                {
                    var serviceName = _registryHelper.ReadNestedKey("Account", installation);
                    if (!string.IsNullOrWhiteSpace(serviceName))
                    {
                        // The value is lowercased and parsed case-sensitively against the enum
                        // names. Unknown names are still recorded in the string set on the next
                        // step.
                        if (Enum.TryParse(serviceName.ToLowerInvariant(), out DriverAccountName driverAccountName))
                        {
                            _installedDrivers.Add(driverAccountName);
                        }
                        _installedDriverStrings.Add(serviceName.ToLowerInvariant());

                        // Device is parsed ignoring case. A missing or unknown value counts that
                        // installation as EyeTracker.
                        if (Enum.TryParse(_registryHelper.ReadNestedKey("device", $@"{installation}\PlatformSettings"), true, out DeviceType deviceType))
                            _installedDeviceTypes.Add(deviceType);
                        else
                            _installedDeviceTypes.Add(DeviceType.EyeTracker);

                        if (bool.TryParse(_registryHelper.ReadNestedKey("DeviceDefaultEnabled", $@"{installation}\PlatformSettings"), out bool deviceDefaultEnabled))
                            DeviceDefaultEnabled = deviceDefaultEnabled && DeviceDefaultEnabled;

                        if (bool.TryParse(_registryHelper.ReadNestedKey("KillOnDisable", $@"{installation}\PlatformSettings"), out bool killOnDisable))
                            KillOnDisable = killOnDisable || KillOnDisable;
                    }
                }
            }
            catch (Exception e)
            {
                this.LogError($"Cannot get access to installed drivers", e);
            }
        }
    }

    public static class IDriverAccountProviderExtensions
    {
        public static bool IsInstalledOnlyHorizon(this IDriverAccountProvider driverAccountProvider) =>
            driverAccountProvider.IsInstalledOnlyOneOf(DeviceType.Horizon, DeviceType.HorizonRGB, DeviceType.HorizonLite);

        public static bool IsInstalledOnlyAware(this IDriverAccountProvider driverAccountProvider) =>
            driverAccountProvider.IsInstalledOnlyOneOf(DeviceType.Aware, DeviceType.AwareRGB);

        public static bool IsInstalledOnlyAwareOrHorizon(this IDriverAccountProvider driverAccountProvider) =>
            driverAccountProvider.IsInstalledOnlyAware() || driverAccountProvider.IsInstalledOnlyHorizon();

        /// <summary>
        /// HorizonLite counts as RGB here as well as in the Horizon family.
        /// </summary>
        public static bool IsInstalledOnlyRGB(this IDriverAccountProvider driverAccountProvider) =>
            driverAccountProvider.IsInstalledOnlyOneOf(DeviceType.AwareRGB, DeviceType.HorizonRGB, DeviceType.HorizonLite);
    }
}
