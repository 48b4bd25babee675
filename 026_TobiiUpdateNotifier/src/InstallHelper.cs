/*
 * Performs one-time upgrade steps for the notifier's installation, using values under its
 * LocalMachine registry key to record at which version each step last ran. ReinstallTask deletes
 * and recreates the scheduled task through schtasks when the recorded task version is known but
 * older than the given one, and collects the command output into the returned text.
 * UpdateStartMenuShortcut recreates the start menu shortcut once when a given version is crossed
 * and records the executable location. Both scheduled-task steps do nothing for users who are not
 * administrators.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Win32;
using Tobii.Cx.Popup.Common.NameProviders;
using Tobii.Cx.Popup.Common.Utilities;
using Tobii.UpdateNotifier.Wrappers;

namespace Tobii.UpdateNotifier
{
    internal class InstallHelper
    {
        private const string InstalledTaskVersionValueName = "InstalledTaskVersion";
        private const string ShortcutUpdatedAtVersionValueName = "ShortcutUpdatedAtVersion";
        private readonly INameProvider _nameProvider;

        public InstallHelper(INameProvider nameProvider)
        {
            _nameProvider = nameProvider;
        }

        private Version ShortcutUpdatedAtVersion
        {
            get
            {
                using (IDisposableRegistryHelper registryHelper = WrapperFactory.GetRegistryHelper(RegistryHive.LocalMachine, _nameProvider.RegistrySubKeyUpdateNotifier))
                {
                    string storedVersion = registryHelper.ReadKey(ShortcutUpdatedAtVersionValueName) ?? "0.0.0.0";
                    Version version = null;
                    try
                    {
                        version = new Version(storedVersion);
                    }
                    catch (FormatException)
                    {
                    }

                    return version ?? new Version(0, 0);
                }
            }

            set
            {
                using (IDisposableRegistryHelper registryHelper = WrapperFactory.GetRegistryHelper(RegistryHive.LocalMachine, _nameProvider.RegistrySubKeyUpdateNotifier))
                {
                    registryHelper.WriteKey(ShortcutUpdatedAtVersionValueName, value, false);
                }
            }
        }

        private Version InstalledTaskVersion
        {
            get
            {
                using (IDisposableRegistryHelper registryHelper = WrapperFactory.GetRegistryHelper(RegistryHive.LocalMachine, _nameProvider.RegistrySubKeyUpdateNotifier))
                {
                    string storedVersion = registryHelper.ReadKey(InstalledTaskVersionValueName) ?? "0.0.0.0";
                    Version version = null;
                    try
                    {
                        version = new Version(storedVersion);
                    }
                    catch (FormatException)
                    {
                    }

                    return version ?? new Version(0, 0);
                }
            }

            set
            {
                using (IDisposableRegistryHelper registryHelper = WrapperFactory.GetRegistryHelper(RegistryHive.LocalMachine, _nameProvider.RegistrySubKeyUpdateNotifier))
                {
                    registryHelper.WriteKey(InstalledTaskVersionValueName, value, false);
                }
            }
        }

        internal string ReinstallTask(Version upToDateVersion)
        {
            StringBuilder stringBuilder = new StringBuilder();
            Version installedTaskVersion = InstalledTaskVersion;
            if (installedTaskVersion > new Version(0, 0, 0, 0) && installedTaskVersion < upToDateVersion)
            {
                using (TextWriter writer = new StringWriter(stringBuilder))
                {
                    RemoveScheduledTask(writer);
                    CreateScheduledTask(writer);
                }
            }

            return stringBuilder.ToString();
        }

        internal bool UpdateStartMenuShortcut(Version upToDateVersion)
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            Version assemblyVersionVersion = asm.GetName().Version;
            if (ShortcutUpdatedAtVersion < upToDateVersion && assemblyVersionVersion > upToDateVersion)
            {
                string exeDir = Path.GetDirectoryName(asm.Location);
                if (exeDir != null)
                {
                    // The link target is the executable in this assembly's directory. The path is
                    // saved as ExecutableLocation only after the shortcut was created.
                    string linkPath = Path.Combine(exeDir, _nameProvider.UpdateNotifierExecutableName);
                    if (ShortcutUtils.CreateStartMenuShortcut(_nameProvider.UpdateNotifierProductName, linkPath, linkPath, _nameProvider.ProductStartMenuFolderName))
                    {
                        new UpdateNotifierSettings(_nameProvider.RegistrySubKeyUpdateNotifier).ExecutableLocation = linkPath;
                        ShortcutUpdatedAtVersion = assemblyVersionVersion;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Registers the task from the XML file beside the executable, to run as SYSTEM. The
        /// assembly version is recorded only when that file exists. Exceptions are logged and
        /// rethrown.
        /// </summary>
        private void CreateScheduledTask(TextWriter writer)
        {
            if (!WindowsSecurityUtils.IsCurrentUserAdmin)
            {
                return;
            }

            try
            {
                InstallUtils.Log(writer, "Creating scheduled task");

                string taskFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, _nameProvider.UpdateNotifierTaskFile);
                if (File.Exists(taskFileName))
                {
                    InstallUtils.RunProcess("schtasks", $"/create /TN \"{_nameProvider.UpdateNotifierTaskName}\" /XML \"{taskFileName}\" /RU SYSTEM", writer);
                    InstalledTaskVersion = Assembly.GetExecutingAssembly().GetName().Version;
                }
                else
                {
                    InstallUtils.Log(writer, $"The file {taskFileName} could not be found");
                }
            }
            catch (Exception exception)
            {
                InstallUtils.LogInstallerException($"Could not create scheduled task {_nameProvider.UpdateNotifierTaskName}", _nameProvider.UpdateNotifierEventLogSourceName, exception, writer);
                throw;
            }
        }

        private void RemoveScheduledTask(TextWriter writer)
        {
            if (!WindowsSecurityUtils.IsCurrentUserAdmin)
            {
                return;
            }

            try
            {
                InstallUtils.Log(writer, "Removing scheduled task");

                // /F deletes without prompting. Any exception is logged but not rethrown, so
                // creation in ReinstallTask still runs.
                InstallUtils.RunProcess("schtasks", $"/Delete /TN \"{_nameProvider.UpdateNotifierTaskName}\" /F", writer);
            }
            catch (Exception exception)
            {
                InstallUtils.LogInstallerException($"Could not remove scheduled task {_nameProvider.UpdateNotifierTaskName}", _nameProvider.UpdateNotifierEventLogSourceName, exception, writer);
            }
        }
    }
}
