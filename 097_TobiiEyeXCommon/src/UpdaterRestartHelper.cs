/*
 * Records in the local-machine updater key which processes should be restarted, and later
 * relaunches the settings app if that was recorded. MarkProcessToBeRestartedIfRunning writes
 * Restart_<name> as true only while a process of that name runs. LaunchSettingsPanelIfRequired
 * reads the settings entry, starts the app from a customized or default path, then writes false.
 * SetValue stores the bool as the string "True" or "False", which Convert.ToBoolean reads back.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Tobii.Tech.NETCommon.Registry;

namespace Tobii.EyeX.Common
{
    public static class UpdaterRestartHelper
    {
        private const string CustomizedConfigAppRegistryKey = @"SOFTWARE\Tobii\EyeX\CustomizedConfigApps";
        private const string UpdaterRestartPath = @"SOFTWARE\Tobii\TobiiUpdater";
        private const string UpdateRestartKeyPrefix = @"Restart_";

        // EyeX Engine Process is already handled by the updater
        public const string EyeXSettingsProcessName = "Tobii.EyeX.Settings";
        public const string EyeXSettingsExeName = "Tobii.EyeX.Settings.exe";

        public static void MarkProcessToBeRestartedIfRunning(string processName)
        {
            if (!ProcessIsRunning(processName)) return;

            SetRestartProcess(processName, true);
        }

        private static bool TryGetCustomizedSettingsPanel(out string path)
        {
            // Ends with path "" when the key is absent, and with null when there is no string Path
            // value; both return false.
            path = "";
            RegistryKey key = Registry.LocalMachine.OpenSubKey($@"{CustomizedConfigAppRegistryKey}\Settings");
            if (key == null) return false;
            path = key.GetValue("Path") as string;
            key.Close();
            if (path == null) return false;
            return true;
        }
        public static void LaunchSettingsPanelIfRequired()
        {
            if (!GetRestartProcess(EyeXSettingsProcessName)) return;

            string settingsPath;
            // The default path joins the settings exe name onto whatever AppPathHelper.GetAppPath
            // returns for the engine exe name.
            if(!TryGetCustomizedSettingsPanel(out settingsPath))
                settingsPath = Path.Combine(AppPathHelper.GetAppPath(EyeXUtils.EngineExeName),
                    EyeXSettingsExeName);
            using (Process process = new Process() { StartInfo = { FileName =  settingsPath } })
                process.Start();

            // The flag is cleared only after Start returns. If launching throws, it stays true,
            // and a later call tries again.
            SetRestartProcess(EyeXSettingsProcessName, false);
        }

        private static bool ProcessIsRunning(string processName)
        {
            return Process.GetProcessesByName(processName).Length != 0;
        }

        private static void SetRestartProcess(string processName, bool value)
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey(UpdaterRestartPath);
            if (key == null) return;

            // For a process named Foo, the value name is Restart_Foo.
            key.SetValue(UpdateRestartKeyPrefix + processName, value);
            key.Close();
        }
        private static bool GetRestartProcess(string processName)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(UpdaterRestartPath);
            if (key == null) return false;

            object result = key.GetValue(UpdateRestartKeyPrefix + processName);
            key.Close();
            // A missing key or missing value both mean false.
            return result != null && Convert.ToBoolean(result);
        }
    }
}
