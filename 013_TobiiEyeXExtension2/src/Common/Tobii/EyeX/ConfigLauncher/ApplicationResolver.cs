/*
 * Resolves the executable path and command-line switch for a configuration application id.
 * GetPathAndCommandLineArguments first calls TryGetCustomizedApplication, which checks the machine
 * registry, and only for ConfigurationPage. When that finds a path, both outputs come from the
 * registry. Otherwise the path comes from the injected IApplicationResolverExtension and the
 * switch from GetDefaultCommandLineArguments.
 */
using Microsoft.Win32;
using System;
using System.IO;
using Tobii.EyeX.ConfigLauncher;
using Tobii.EyeX.Framework.States;

namespace Tobii.EyeX.Extension2.Common.Tobii.EyeX.ConfigLauncher
{
    public class ApplicationResolver
    {
        /// <summary>
        /// Name of the subkey under CustomizedConfigAppRegistryKey that holds the override for
        /// ConfigurationPage.
        /// </summary>
        public const string SettingsKey = "Settings";

        /// <summary>
        /// Single switches passed to the default executable. GetDefaultCommandLineArguments picks
        /// one for each application id.
        /// </summary>
        private const string SetupDisplayArgument = "-S";
        private const string CalibrateArgument = "-C";
        private const string CreateNewProfileArgument = "-N";
        private const string ResolveArgument = "-R";
        private const string EyePositionArgument = "-P";
        private const string GuestCalibrateArgument = "-G";
        private const string RetailCalibrateArgument = "-Q";
        private const string EyeCaptureArgument = "-E";
        private const string FirmwareUpgradeArgument = "-F";
        
        /// <summary>
        /// Read relative to HKEY_LOCAL_MACHINE, with a per-application subkey name appended after a
        /// backslash.
        /// </summary>
        private const string CustomizedConfigAppRegistryKey = @"SOFTWARE\Tobii\EyeX\CustomizedConfigApps";

        private readonly IStateManager _stateManager;
        private readonly IApplicationResolverExtension _extension;

        public ApplicationResolver(IStateManager stateManager, IApplicationResolverExtension extension)
        {
            _stateManager = stateManager;
            _extension = extension;
        }
      
        /// <summary>
        /// On return both outputs are set, either both from the registry override or both from the
        /// defaults.
        /// </summary>
        public void GetPathAndCommandLineArguments(ConfigApplicationId applicationId, out string path, out string commandLineArguments)
        {
            if (TryGetCustomizedApplication(applicationId, out path, out commandLineArguments))
            {
                return;
            }

            // Reached for every id except a ConfigurationPage that has a usable registry override.
            path = _extension.GetDefaultPath(applicationId);
            commandLineArguments = GetDefaultCommandLineArguments(applicationId);
        }
    
        /// <summary>
        /// Maps each id to one switch; for example, CalibrateEyeX gives "-C". TestEyeTracking,
        /// ConfigurationPage and Diagnostics start with no switch (an empty string), and any id not
        /// listed throws NotSupportedException.
        /// </summary>
        private string GetDefaultCommandLineArguments(ConfigApplicationId applicationId)
        {
            switch (applicationId)
            {
                case ConfigApplicationId.CalibrateEyeXIdent:
                    return CreateNewProfileArgument;                
                case ConfigApplicationId.CalibrateEyeX:
                    return CalibrateArgument;
                case ConfigApplicationId.CalibrateEyeXGuest:
                    return GuestCalibrateArgument;
                case ConfigApplicationId.SetupEyeXDisplay:
                    return SetupDisplayArgument;
                case ConfigApplicationId.TrackingStatus:
                    return EyePositionArgument;
                case ConfigApplicationId.ResolveProfile:
                    return ResolveArgument;
                case ConfigApplicationId.ConfigurationEyeCapture:
                    return EyeCaptureArgument;
                case ConfigApplicationId.TestEyeTracking:
                case ConfigApplicationId.ConfigurationPage:
                case ConfigApplicationId.Diagnostics:
                    return "";
                case ConfigApplicationId.FirmwareUpgrade:
                    return FirmwareUpgradeArgument;
                case ConfigApplicationId.CalibrateEyeXRetail:
                    return RetailCalibrateArgument;
                default:
                    throw new NotSupportedException("Not supported application");
            }
        }

        /// <summary>
        /// Looks up a registry override, and only ConfigurationPage has one. It returns false for
        /// any other id, for a missing key, and for a Path value that is absent or not a string.
        /// </summary>
        private static bool TryGetCustomizedApplication(ConfigApplicationId applicationId, out string path, out string commandArguments)
        {
            // Both outputs are cleared first, so every early return leaves them null.
            path = commandArguments = null;
            string customizedConfigAppRegistryKeyName = "";
            switch (applicationId)
            {
                case ConfigApplicationId.ConfigurationPage:
                    customizedConfigAppRegistryKeyName = SettingsKey;
                    break;
                default:
                    return false;
            }
            
            // Example: ConfigurationPage opens
            // HKLM\SOFTWARE\Tobii\EyeX\CustomizedConfigApps\Settings, read-only because OpenSubKey
            // is given no writable flag.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(String.Format(@"{0}\{1}", CustomizedConfigAppRegistryKey, customizedConfigAppRegistryKeyName));
            if (key == null)
            {
                return false;
            }

            // The using block disposes the key on every return path inside it, including the false
            // return when Path is missing.
            using (key)
            {
                // "as string" turns a value of any other registry type into null, which is then
                // treated like a missing Path.
                path = key.GetValue("Path") as string;
                if (path == null)
                {
                    return false;
                }

                // A missing CommandLineArguments value is allowed and becomes an empty string, so
                // a found override never yields null arguments.
                commandArguments = key.GetValue("CommandLineArguments") as string ?? string.Empty;
                key.Close();

                return true;
            }
        }
    }
}
