/*
 * Maps a ConfigApplicationId to the executable path and argument string used to launch it.
 * GetPathAndCommandLineArguments first looks for a registry override under HKEY_LOCAL_MACHINE and,
 * only when none is found, builds a default path from an AppPathHelper folder plus an executable
 * name, with a default switch string. Both default switches must list the same ids, because an id
 * missing from either throws NotSupportedException.
 */
namespace Tobii.EyeX.ConfigLauncher
{
    using System;
    using System.IO;
    using Tobii.Tech.NETCommon.Registry;
    using Framework.States;
    using Microsoft.Win32;

    /// <summary>
    /// Resolves the path and command line arguments for EyeX Panel applications
    /// </summary>
    public class ApplicationResolver
    {
        /// <summary>
        /// Switches returned by GetDefaultCommandLineArguments, at most one per application id.
        /// </summary>
        private const string SetupDisplayArgument      = "-S";
        private const string CalibrateArgument         = "-C";
        private const string CreateNewProfileArgument  = "-N";
        private const string ResolveArgument           = "-R";
        private const string EyePositionArgument       = "-P";
        private const string GuestCalibrateArgument    = "-G";
        private const string RetailCalibrateArgument   = "-Q";
        private const string EyeCaptureArgument        = "-E";
        private const string FirmwareUpgradeArgument   = "-F";

        /// <summary>
        /// Executable names that GetDefaultPath joins to the folder returned by
        /// AppPathHelper.GetAppPath.
        /// </summary>
        private const string ConfigurationExeName      = "Tobii.EyeX.Configuration.exe";
        private const string SettingsExeName           = "Tobii.EyeX.Interaction.Settings.UI.exe";
        private const string TestEyeTrackingExeName    = "Tobii.EyeX.Interaction.TestEyeTracking.exe";
        private const string DiagnosticsExeName        = "Tobii.EyeX.Diagnostics.exe";

        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; TryGetCustomizedApplication appends a backslash and a
        /// subkey name such as SettingsKey.
        /// </summary>
        private const string CustomizedConfigAppRegistryKey = "SOFTWARE\\Tobii\\EyeX\\CustomizedConfigApps";
        public  const string SettingsKey                    = "Settings";

        private readonly IStateManager _stateManager;

        public ApplicationResolver(IStateManager stateManager)
        {
            _stateManager = stateManager;
        }

        /// <summary>
        /// An override replaces both outputs together, never just one. Example: Recalibrate has no
        /// override, so path is the Tobii.EyeX.Config.exe app folder joined with
        /// Tobii.EyeX.Configuration.exe, and the arguments are "-C".
        /// </summary>
        public void GetPathAndCommandLineArguments(ConfigApplicationId applicationId, out string path, out string commandLineArguments)
        {
            if (TryGetCustomizedApplication(applicationId, out path, out commandLineArguments))
            {
                // Application path and command line arguments are already retrieved.
            } 
            else
            {
                // The path is resolved before the arguments, so an unsupported id throws from
                // GetDefaultExecutableName first.
                path = GetDefaultPath(applicationId);
                commandLineArguments = GetDefaultCommandLineArguments(applicationId);
            }
        }

        /// <summary>
        /// Picks the folder name passed to AppPathHelper.GetAppPath; EyeXSettings and
        /// TestEyeTracking share one folder, and every other id, unsupported ones included, gets
        /// the config folder.
        /// </summary>
        private string GetDefaultPath(ConfigApplicationId applicationId)
        {
            string appFolder;
            if (applicationId == ConfigApplicationId.EyeXSettings)
                appFolder = "Tobii.EyeX.Interaction.exe";
            else if (applicationId == ConfigApplicationId.TestEyeTracking)
                appFolder = "Tobii.EyeX.Interaction.exe";
            else
                appFolder = "Tobii.EyeX.Config.exe";
            
            return Path.Combine(AppPathHelper.GetAppPath(appFolder), GetDefaultExecutableName(applicationId));
        }

        /// <summary>
        /// Ids that launch without a switch return an empty string rather than null, so callers
        /// always get a usable argument string for supported ids.
        /// </summary>
        private string GetDefaultCommandLineArguments(ConfigApplicationId applicationId)
        {
            switch (applicationId)
            {
                case ConfigApplicationId.CreateNewProfile:
                    return CreateNewProfileArgument;
                case ConfigApplicationId.Recalibrate:
                    return CalibrateArgument;
                case ConfigApplicationId.GuestCalibration:
                    return GuestCalibrateArgument;
                case ConfigApplicationId.SetupDisplay:
                    return SetupDisplayArgument;
                case ConfigApplicationId.EyePosition:
                    return EyePositionArgument;
                case ConfigApplicationId.ResolveConfiguration:
                    return ResolveArgument;
                case ConfigApplicationId.EyeCapture:
                    return EyeCaptureArgument;
                case ConfigApplicationId.EyeXSettings:
                    return "";
                case ConfigApplicationId.TestEyeTracking:
                    return "";
                case ConfigApplicationId.Diagnostics:
                    return "";
                case ConfigApplicationId.FirmwareUpgrade:
                    return FirmwareUpgradeArgument;
                case ConfigApplicationId.RetailCalibration:
                    return RetailCalibrateArgument;
                default:
                    throw new NotSupportedException("Not supported application");
            }
        }

        /// <summary>
        /// Any id added to ConfigApplicationId must be added here and in
        /// GetDefaultCommandLineArguments, or launching it throws NotSupportedException.
        /// </summary>
        private string GetDefaultExecutableName(ConfigApplicationId applicationId)
        {
            switch (applicationId)
            {
                case ConfigApplicationId.Recalibrate:
                case ConfigApplicationId.GuestCalibration:
                case ConfigApplicationId.CreateNewProfile:
                case ConfigApplicationId.SetupDisplay:
                case ConfigApplicationId.EyePosition:
                case ConfigApplicationId.ResolveConfiguration:
                case ConfigApplicationId.EyeCapture:
                case ConfigApplicationId.FirmwareUpgrade:
                case ConfigApplicationId.RetailCalibration:
                    return ConfigurationExeName;
                case ConfigApplicationId.EyeXSettings:
                    return SettingsExeName;
                case ConfigApplicationId.TestEyeTracking:
                    return TestEyeTrackingExeName;
                case ConfigApplicationId.Diagnostics:
                    return DiagnosticsExeName;
                default:
                    throw new NotSupportedException("Not supported application");
            }
        }

        /// <summary>
        /// Only EyeXSettings can be overridden; it reads the Path and CommandLineArguments values
        /// from the Settings subkey. Returns false with both outputs null when the id differs, the
        /// subkey is absent or Path is missing.
        /// </summary>
        private static bool TryGetCustomizedApplication(ConfigApplicationId applicationId, out string path, out string commandArguments)
        {
            // Out parameters must be assigned before the early returns below.
            path = commandArguments = null;

            string key = "";
            if (applicationId == ConfigApplicationId.EyeXSettings)
                key = SettingsKey;
            else
                return false;

            var subkey = Registry.LocalMachine.OpenSubKey(CustomizedConfigAppRegistryKey + "\\" + key);
            if (subkey == null) return false;

            // A Path value stored as a non-string type becomes null through the as cast and is
            // treated like a missing value.
            path = subkey.GetValue("Path") as string;
            if (path == null)
            {
                // The key is closed on both exit paths once it has been opened.
                subkey.Close();
                return false;
            }

            // A missing or non-string arguments value becomes an empty string, so an override may
            // specify only a path.
            commandArguments = subkey.GetValue("CommandLineArguments") as string ?? string.Empty;
            subkey.Close();
            
            return true;
        }
    }
}
