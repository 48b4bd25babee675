/*
 * Maps each TobiiApplication to a process name and resolves its executable path from the registry.
 * Most applications are found through the Windows App Paths entry of an install key, with the
 * process name plus ".exe" appended. The intro and overview applications instead read a complete
 * ExePath value under their own Tobii key. TryStartTobiiApplication resolves that path on a
 * thread-pool task and launches the process, turning an unresolved path or a launch error into
 * false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Registry;


namespace Tobii.EyeX.Interaction.Foundation.Applications
{
    public static class TobiiApplicationUtils
    {

        /// <summary>
        /// Process names are base names without an extension; the path builder appends ".exe" where
        /// it builds a path.
        /// </summary>
        private static readonly string InteractionEngineProcessName = "Tobii.EyeX.Engine";

        private static readonly string EyeXInteractionProcessName = "Tobii.EyeX.Interaction";
        private static readonly string ConfigurationProcessName = "Tobii.EyeX.Configuration";
        private static readonly string EyeXIntroProcessName = "EyeXInteractiveIntro";
        private static readonly string EyeXProductOverviewProcessName = "EyeXOverview";
        private static readonly string SettingsProcessName = "Tobii.EyeX.Interaction.Settings.UI";
        private static readonly string TroubleshootProcessName = "Tobii.EyeX.Diagnostics";
        private static readonly string NewTroubleshooterProcessName = "Tobii.EyeX.Troubleshoot";
        private static readonly string TestEyeTrackingProcessName = "Tobii.EyeX.Interaction.TestEyeTracking";

        /// <summary>
        /// App Paths subkey names; one key can locate the folder for several applications.
        /// </summary>
        private const string ConfigInstallKey = "Tobii.EyeX.Config.exe";
        private const string InteractionInstallKey = "Tobii.EyeX.Interaction.exe";
        private const string InteractionEngineInstallKey = "Tobii.EyeX.Engine.exe";
        private const string NewTroubleshooterInstallKey = "Tobii.EyeX.Troubleshoot.exe";

        /// <summary>
        /// Holds all nine TobiiApplication values; indexing with anything else, such as a cast
        /// integer, throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<TobiiApplication, string> ApplicationToProcessNameDictionary =
            new Dictionary<TobiiApplication, string>
            {
                {TobiiApplication.InteractionEngine, InteractionEngineProcessName},
                {TobiiApplication.EyeXInteraction, EyeXInteractionProcessName},
                {TobiiApplication.Settings, SettingsProcessName},
                {TobiiApplication.TestEyeTracking, TestEyeTrackingProcessName},
                {TobiiApplication.Configuration, ConfigurationProcessName},
                {TobiiApplication.TroubleShoot, TroubleshootProcessName},
                {TobiiApplication.NewTroubleshooter, NewTroubleshooterProcessName},
                {TobiiApplication.EyeXIntro, EyeXIntroProcessName},
                {TobiiApplication.EyeXProductOverview, EyeXProductOverviewProcessName},
            };

        public static string GetProcessNameForTobiiApplication(TobiiApplication application)
        {
            return ApplicationToProcessNameDictionary[application];
        }

        /// <summary>
        /// Builds the full path. For Settings, with the Interaction key's Path value set to folder
        /// F, the result is F\Tobii.EyeX.Interaction.Settings.UI.exe.
        /// </summary>
        public static string GetExecutionFilePathForTobiiApplication(TobiiApplication application)
        {
            var processName = ApplicationToProcessNameDictionary[application];

            switch (application)
            {
                case TobiiApplication.InteractionEngine:
                    // When the App Paths entry is absent the folder is null and Path.Combine
                    // throws ArgumentNullException, which the launcher turns into false.
                    return Path.Combine(GetInstalledAppPath(InteractionEngineInstallKey), $"{processName}.exe");
                // These three share the Interaction install folder and differ only in file name.
                case TobiiApplication.EyeXInteraction:
                case TobiiApplication.TestEyeTracking:
                case TobiiApplication.Settings:
                    return Path.Combine(GetInstalledAppPath(InteractionInstallKey), $"{processName}.exe");

                case TobiiApplication.Configuration:
                case TobiiApplication.TroubleShoot:
                    return Path.Combine(GetInstalledAppPath(ConfigInstallKey), $"{processName}.exe");
                case TobiiApplication.NewTroubleshooter:
                    return Path.Combine(GetInstalledAppPath(NewTroubleshooterInstallKey), $"{processName}.exe");
                case TobiiApplication.EyeXIntro:
                    // Unlike the cases above, the stored value is used as the whole path, with
                    // nothing appended.
                    return GetExecutionPathFromRegistry(@"SOFTWARE\Tobii\EyeXIntro");
                case TobiiApplication.EyeXProductOverview:
                    return GetExecutionPathFromRegistry(@"SOFTWARE\Tobii\EyeXOverview");
                default:
                    throw new ArgumentOutOfRangeException(nameof(application), application, null);
            }
        }

        /// <summary>
        /// Reads the ExePath value under the given HKLM subkey; the helper is disposed as soon as
        /// the value is read.
        /// </summary>
        private static string GetExecutionPathFromRegistry(string registryPath)
        {
            using (var registryHelper = new RegistryHelper(RegistryHive.LocalMachine, registryPath))
            {
                return registryHelper.ReadKey("ExePath");
            }
        }

        private static string GetInstalledAppPath(string appKey)
        {
            // Registry.GetValue returns null when the key is missing and the supplied null when
            // the Path value is missing; the as-cast also turns a non-string value into null.
            return Registry.GetValue($@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\{appKey}", "Path", null) as string;
        }

        public static Task<bool> TryStartTobiiApplication(TobiiApplication tobiiApplication, string arguments,
            bool waitForExit, bool useWorkingDirectory = false)
        {
            // The whole lookup and launch run on the thread pool, so the caller never blocks; with
            // waitForExit the task stays pending until the process exits.
            return Task.Run(() =>
            {
                string executionFile;
                try
                {
                    executionFile = GetExecutionFilePathForTobiiApplication(tobiiApplication);
                }
                catch (ArgumentNullException)
                {
                    // Covers every App Paths case, not only the engine: a null folder makes
                    // Path.Combine throw here.
                    return false;
                }
                // A resolved path of null is also reported as a failed start.
                if (executionFile == null)
                {
                    return false;
                }

                // With useWorkingDirectory the process starts in the executable's folder;
                // otherwise the empty directory makes Process use the current directory.
                // GetDirectoryName can return null for a root path, hence the ?? below.
                var work_dir = useWorkingDirectory ? Path.GetDirectoryName(executionFile): "";

                var process = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        FileName = executionFile,
                        Arguments = arguments,
                        WorkingDirectory = work_dir ?? ""
                    },
                    EnableRaisingEvents = true,
                };

                try
                {
                    process.Start();

                    if (waitForExit)
                    {
                        process.WaitForExit();
                    }

                    // True means the process was launched, not that it succeeded; its exit code is
                    // not read.
                    return true;
                }
                catch (Exception)
                {
                    // Any launch failure, for example a file that does not exist, is reported as
                    // false rather than faulting the task.
                    return false;
                }
                finally
                {
                    // Disposing releases this object's handle only; the launched process keeps
                    // running.
                    process.Dispose();
                }
            });
        }
    }
}
