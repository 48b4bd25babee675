/*
 * Replaces the installed launcher executable with the copy that arrives in the update package
 * folder. Update first checks whether a launcher process is running and returns false if one is.
 * Otherwise it copies the new file over the old one, and any exception becomes false. The pending
 * check only tests that the new file exists. Cleanup deletes nothing, so the downloaded launcher
 * stays until MainApplicationUpdateWorker's Cleanup removes the package folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Utilities;
using Briteza.Phoenix.Updater.Utilities.Extensions;

namespace Briteza.Phoenix.Updater.Models.Workers
{
    internal class LauncherUpdateWorker : IUpdateWorker
    {
        private const string ClassId = nameof(LauncherUpdateWorker);
        private readonly ILog _log;

        // Paths
        private readonly string _launcher = Paths.LauncherPath;

        /// <summary>
        /// This is the folder and name that MainApplicationUpdateWorker unzips its package into and
        /// deliberately skips when copying, so the new launcher comes from the main update package.
        /// </summary>
        private readonly string _launcherNew =
            Path.Combine(Paths.DownloadUpdatePackageFolderPath, Paths.LauncherName);
        
        public LauncherUpdateWorker(ILog log)
        {
            _log = log;
        }

        public bool CheckIfUpdateIsDownloadedAndPending()
        {
            return File.Exists(_launcherNew);
        }

        public bool Cleanup()
        {
            return true;
        }

        public bool Update()
        {
            if (CheckIfProcessIsRunning())
            {
                _log.DebugCallerData(ClassId, "Skip: Launcher is running");
                return false;
            }

            return UpdateLauncher();
        }

        private bool CheckIfProcessIsRunning()
        {
            // Removes every case-sensitive ".exe" occurrence before the process lookup, e.g.
            // "Name.exe" becomes "Name".
            var processName = Paths.LauncherName.Replace(".exe", string.Empty);
            var isRunning = processName.IsProcessRunning();
            _log.DebugCallerData(ClassId, $"Launcher process running check. Process=[{processName}]. IsRunning=[{isRunning}].");
            return isRunning;
        }

        private bool UpdateLauncher()
        {
            _log.DebugCallerData(ClassId, $"Launcher={_launcher}. LauncherNew={_launcherNew}");

            try
            {
                _log.InfoCallerData(ClassId, "Checking if the new launcher exists...");

                // Checked again because Update does not require a prior pending check. A missing
                // file returns false instead of throwing from File.Copy.
                if (!File.Exists(_launcherNew))
                {
                    _log.WarnCallerData(ClassId, "New launcher file doesn't exists!");
                    return false;
                }

                _log.InfoCallerData(ClassId, $"Copy new launcher to install folder! [From = {_launcherNew}, To = {_launcher}]");
                // Overwrite is true, so the existing launcher is replaced in place. An IO failure
                // here lands in the catch and returns false.
                File.Copy(_launcherNew, _launcher, true);
            }
            catch (Exception ex)
            {
                _log.WarnCallerData(ClassId, "Exception during replacing launcher file!", ex);
                return false;
            }
            
            return true;
        }
    }
}
