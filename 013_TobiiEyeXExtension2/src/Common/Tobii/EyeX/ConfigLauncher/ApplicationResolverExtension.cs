/*
 * Supplies default executable locations for configuration application ids. GetDefaultPath picks
 * which installed application's folder to use, asks AppPathHelper for that folder, and appends the
 * file name from GetDefaultExecutableName. Every public method runs under the same lock object.
 */
using System;
using System.IO;
using Tobii.Tech.NETCommon.Registry;
using Tobii.EyeX.ConfigLauncher;

namespace Tobii.EyeX.Extension2.Common.Tobii.EyeX.ConfigLauncher
{
    public class ApplicationResolverExtension : IApplicationResolverExtension
    {
        private const string ConfigurationExeName = "Tobii.EyeX.Configuration.exe";
        private const string TestEyeTrackingExeName = "Tobii.EyeX.Interaction.TestEyeTracking.exe";
        private const string DiagnosticsExeName = "Tobii.EyeX.Diagnostics.exe";
        private const string SettingsExeName = "Tobii.EyeX.Interaction.Settings.UI.exe";
        private const string EyeXConfig = "Tobii.EyeX.Config.exe";
        private readonly object _appResolverExtensionLock = new object();

        /// <summary>
        /// The folder lookup uses Tobii.EyeX.Interaction.exe for ConfigurationPage and
        /// TestEyeTracking, and Tobii.EyeX.Config.exe for every other id. Example: Diagnostics
        /// combines the Config folder with Tobii.EyeX.Diagnostics.exe.
        /// </summary>
        public string GetDefaultPath(ConfigApplicationId applicationId)
        {
            lock (_appResolverExtensionLock)
            {
                var appName = EyeXConfig;
                switch (applicationId)
                {
                    case ConfigApplicationId.ConfigurationPage:
                        appName = "Tobii.EyeX.Interaction.exe";
                        break;
                    case ConfigApplicationId.TestEyeTracking:
                        appName = "Tobii.EyeX.Interaction.exe";
                        break;
                }
                // GetDefaultExecutableName takes the same lock again, which works because a C#
                // lock is reentrant on the same thread.
                return Path.Combine(AppPathHelper.GetAppPath(appName), GetDefaultExecutableName(applicationId));
            }
        }

        /// <summary>
        /// Seven calibration, display, status and profile ids share Tobii.EyeX.Configuration.exe.
        /// ConfigurationEyeCapture, FirmwareUpgrade and any other unlisted id throw
        /// NotSupportedException.
        /// </summary>
        public string GetDefaultExecutableName(ConfigApplicationId applicationId)
        {
            lock (_appResolverExtensionLock)
            {
                switch (applicationId)
                {
                    case ConfigApplicationId.CalibrateEyeXIdent:
                    case ConfigApplicationId.CalibrateEyeX:
                    case ConfigApplicationId.CalibrateEyeXGuest:
                    case ConfigApplicationId.SetupEyeXDisplay:
                    case ConfigApplicationId.TrackingStatus:
                    case ConfigApplicationId.ResolveProfile:
                    case ConfigApplicationId.CalibrateEyeXRetail:
                        return ConfigurationExeName;
                    case ConfigApplicationId.ConfigurationPage:
                        return SettingsExeName;
                    case ConfigApplicationId.TestEyeTracking:
                        return TestEyeTrackingExeName;
                    case ConfigApplicationId.Diagnostics:
                        return DiagnosticsExeName;
                    default:
                        throw new NotSupportedException("Not supported application");
                }
            }
        }

        /// <summary>
        /// Returns the same name that GetDefaultExecutableName gives for ConfigurationPage.
        /// </summary>
        public string GetSettingsExeName()
        {
            lock (_appResolverExtensionLock)
            {
                return SettingsExeName;
            }
        }
    }
}
