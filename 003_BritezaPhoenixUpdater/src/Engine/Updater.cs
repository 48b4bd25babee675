/*
 * Runs the update cycle for the updater, the main application and the launcher, and keeps its
 * findings in the in-memory _updateStatus. CheckForUpdate resets that status and the registry
 * flags, then checks prerequisites. It updates the updater itself, downloads the installer, the
 * application package and the resources, and validates the installed application, with each step
 * raising flags. If an update is reported, it starts a background task that runs UpdateApplication
 * and then UpdateLauncher, which read those flags and install the pending downloads. All three
 * public methods share _updateLock and the IsUpdating flag, so only one run proceeds at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Briteza.Common.Logging;
using Briteza.Phoenix.Updater.Models;
using Briteza.Phoenix.Updater.Models.Client;
using Briteza.Phoenix.Updater.Models.Validators;
using Briteza.Phoenix.Updater.Models.Workers;
using Briteza.Phoenix.Updater.Utilities;

namespace Briteza.Phoenix.Updater.Engine
{
    /// <summary>
    /// Serves as downloader, validator and installer in order to update applications and their backend.
    /// </summary>
    internal class Updater : IUpdater
    {
        /// <summary>
        /// Tag passed to every log call so entries name this class.
        /// </summary>
        private const string ClassId = nameof(Updater);

        private readonly ILog _log;

        private readonly IServiceClient _client;
        private readonly IValidator _validator;

        private readonly IDownloadWorker _downloadWorker;
        private readonly IUpdateWorker _updateWorker;

        /// <summary>
        /// Serializes the three public entry points. IsUpdating is read before the lock is taken,
        /// so a caller that sees a run in progress returns at once instead of queueing.
        /// </summary>
        private readonly object _updateLock = new object();

        /// <summary>
        /// Filled only by CheckForUpdate on this same instance and read by the install steps.
        /// Without a prior check on this instance, the installer, package and launcher installs are
        /// skipped.
        /// </summary>
        private readonly UpdateStatus _updateStatus;


        /// <summary>
        /// Leaves _downloadWorker and _updateWorker null, so DownloadResources, UpdateSelf and
        /// RunUpdaterInstaller create their default workers. The client starts from the server URL
        /// stored in the registry.
        /// </summary>
        public Updater(ILog log)
        {
            _log = log;

            _client = new ServiceClient(log, RegistryKeys.ServerUrl);
            _validator = new Validator();

            _updateStatus = new UpdateStatus();
        }

        /// <summary>
        /// A non-null downloadWorker replaces both the resource worker list and the self-update
        /// download worker, and updateWorker replaces the self-install worker.
        /// </summary>
        internal Updater(ILog log, IServiceClient client, IValidator validator, IDownloadWorker downloadWorker, IUpdateWorker updateWorker)
        {
            _log = log;

            _client = client;
            _validator = validator;

            _downloadWorker = downloadWorker;
            _updateWorker = updateWorker;

            _updateStatus = new UpdateStatus();
        }


        /// <summary>
        /// True from entry until exit of any public method; only this class sets it.
        /// </summary>
        public bool IsUpdating { get; private set; }

        #region Public methods

        /// <inheritdoc cref="IUpdater.CheckForUpdate"/>
        public void CheckForUpdate()
        {
            if (IsUpdating)
            {
                _log.DebugCallerData(ClassId, $"Update is already in progress. Abort.");
                return;
            }

            lock (_updateLock)
            {
                _log.DebugCallerData(ClassId);

                IsUpdating = true;
                try
                {
                // Cleared first so flags from an earlier run cannot leak into this one.
                _updateStatus.Reset();

                // Reset the registry keys
                RegistryKeys.IsUpdateAvailable = false;
                // Outside readers of the registry see no pending or running update until this
                // check finishes.
                RegistryKeys.IsUpdateInProgress = false;

                // If prerequisites fail, nothing is downloaded, the status stays reset and the
                // registry availability flag is written back as false.
                if (Validation())
                {
                    // Self-update runs before the downloads. Validation runs last because it only
                    // matters when no earlier step has flagged a package.
                    UpdateSelf();
                    // Downloads without an availability check, and its result is not recorded.
                    // Exceptions from this step or from DownloadResources are not caught here.
                    DownloadUpdatePackage();
                    DownloadMainInstaller();
                    DownloadMainApplication();
                    DownloadResources();
                    ValidateMainApplication();
                }
                }
                finally
                {
                    // An exception leaves through here, so IsUpdating is cleared but the registry
                    // write and the background update below are skipped. Clearing it before the
                    // lock is released lets the task below pass its IsUpdating check.
                    IsUpdating = false;
                }

                // Update registry keys
                RegistryKeys.IsUpdateAvailable = _updateStatus.IsUpdateAvailable;

                _log.DebugCallerData(ClassId, $"New update available: [{_updateStatus.IsUpdateAvailable}].");
            }

            // To start update automatically, always run separate task
            if (_updateStatus.IsUpdateAvailable)
            {
                // Runs on a pool thread so the caller returns without waiting. Each call takes the
                // lock again and waits if it is still held.
                Task.Run(() =>
                {
                    UpdateApplication();
                    UpdateLauncher();
                });
            }
        }

        /// <inheritdoc cref="IUpdater.UpdateApplication"/>
        public void UpdateApplication(bool isLauncherCall = false)
        {
            if (IsUpdating)
            {
                _log.DebugCallerData(ClassId, $"Update is already in progress. Abort.");
                return;
            }

            lock (_updateLock)
            {
                _log.DebugCallerData(ClassId, $"Execute update application. IsLauncherCall=[{isLauncherCall}].");

                IsUpdating = true;

                // Proceeds if prerequisites hold or the registry already reports an update, so a
                // registry flag from an earlier check is enough.
                if (Validation() || RegistryKeys.IsUpdateAvailable)
                {
                    try
                    {
                        RegistryKeys.IsUpdateInProgress = true;

                        // Short-circuits. If the installer install returns true, the package
                        // install is not attempted in this call, and it runs only when the
                        // installer path returns false.
                        if (UpdateMainInstaller() || UpdateMainApplication())
                        {
                            RegistryKeys.IsUpdateAvailable = false;
                        }
                    }
                    catch (Exception e)
                    {
                        _log.ErrorCallerData(ClassId, $"Error occurred during update application! Error=[{e.Message}]!");
                    }
                }

                // Reached on every path, including failed validation and caught exceptions.
                RegistryKeys.IsUpdateInProgress = false;
                IsUpdating = false;
            }
        }

        /// <inheritdoc cref="IUpdater.UpdateLauncher"/>
        public void UpdateLauncher(bool isLauncherCall = false)
        {
            if (IsUpdating)
            {
                _log.DebugCallerData(ClassId, $"Update is already in progress. Abort.");
                return;
            }

            lock (_updateLock)
            {
                _log.DebugCallerData(ClassId, $"Execute update launcher. IsLauncherCall=[{isLauncherCall}].");

                IsUpdating = true;

                // Unlike UpdateApplication, the registry flag alone does not allow this update to
                // proceed.
                if (Validation())
                {
                    try
                    {
                        RegistryKeys.IsUpdateInProgress = true;

                        // The result is ignored, and the registry availability flag is left
                        // unchanged.
                        UpdateLauncherApplication();
                    }
                    catch (Exception e)
                    {
                        _log.ErrorCallerData(ClassId, $"Error occurred during update launcher! Error=[{e.Message}]!");
                    }
                }

                RegistryKeys.IsUpdateInProgress = false;
                IsUpdating = false;
            }
        }

        #endregion

        #region Update methods

        /// <summary>
        /// Check if validation prerequisites are fulfilled.
        /// </summary>
        /// <returns>True, if validation prerequisites are fulfilled, otherwise false.</returns>
        private bool Validation()
        {
            // The install check comes first, so a broken installation never reconfigures the
            // client.
            if (!_validator.IsValid)
            {
                _log.WarnCallerData(ClassId, $"Product is not properly installed!");
                return false;
            }

            // Re-reads the registry URL on every call so a changed server takes effect. A blank
            // URL fails here.
            if (!_client.UpdateUrl(RegistryKeys.ServerUrl))
            {
                _log.WarnCallerData(ClassId, $"Client is not properly configured!");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Download update package in form of a zip file from parameterized client and unzip it locally.
        /// </summary>
        private void DownloadUpdatePackage()
        {
            // Uses the same worker type as DownloadMainApplication, but leaves _updateStatus
            // untouched.
            var worker = new MainApplicationUpdateWorker(_log, _client);

            worker.DownloadAndPrepareFiles();
        }

        /// <summary>
        /// Download main application installer and unzip downloaded installer file locally.
        /// </summary>
        private void DownloadMainInstaller()
        {
            var worker = new MainApplicationInstallerWorker(_log, _client);

            try
            {
                // Nothing newer on the server leaves the installer flag unchanged.
                if (!worker.CheckIfUpdateIsAvailable())
                {
                    return;
                }

                var result = worker.DownloadAndPrepareFiles();

                _log.DebugCallerData(ClassId, $"Update binaries successfully downloaded and unzipped: [{result}]!");

                // OR-assignment means a false result never clears a flag already set in this run.
                _updateStatus.IsUpdateInstallerAvailable |= result;
            }
            catch (Exception e)
            {
                _log.ErrorCallerData(ClassId, $"Error occurred during download main application! Error=[{e.Message}]!");
            }
        }

        /// <summary>
        /// Download main application and unzip downloaded binaries locally.
        /// </summary>
        private void DownloadMainApplication()
        {
            var worker = new MainApplicationUpdateWorker(_log, _client);

            try
            {
                if (!worker.CheckIfUpdateIsAvailable())
                {
                    return;
                }

                var result = worker.DownloadAndPrepareFiles();

                _log.DebugCallerData(ClassId, $"Update binaries successfully downloaded and unzipped: [{result}]!");

                // This package flag is also set by DownloadResources and ValidateMainApplication,
                // and any one of them can set it.
                _updateStatus.IsUpdatePackageAvailable |= result;
            }
            catch (Exception e)
            {
                _log.ErrorCallerData(ClassId, $"Error occurred during download main application! Error=[{e.Message}]!");
            }
        }

        /// <summary>
        /// Download resources zip file from parameterized worker or default worker and unzip downloaded binaries locally.
        /// </summary>
        private void DownloadResources()
        {
            // An injected worker replaces the default list entirely rather than adding to it.
            var workers = _downloadWorker != null ? new List<IDownloadWorker> { _downloadWorker } : new List<IDownloadWorker>
            {
                new NeuralClassifiersDownloadWorker(_log, _client)
            };

            foreach (var worker in workers)
            {
                if (!worker.CheckIfUpdateIsAvailable()) continue;

                var result = worker.DownloadAndPrepareFiles();

                _log.DebugCallerData(ClassId, $"Worker: [{worker.GetType().Name}]. Files successfully downloaded: [{result}]!");

                // A resource download raises the package flag, which can trigger both the main
                // application and the launcher install.
                _updateStatus.IsUpdatePackageAvailable |= result;
            }

        }

        /// <summary>
        /// Validate main application and flag an update if it is not valid.
        /// </summary>
        private void ValidateMainApplication()
        {
            var worker = new MainApplicationValidationWorker(_log, _client);

            // Skipped when a package is already flagged, since the result could only set the same
            // flag.
            if (_updateStatus.IsUpdatePackageAvailable || !worker.CheckValidationPrerequisite())
            {
                return;
            }

            var result = worker.Validate();

            _log.DebugCallerData(ClassId, $"Application is valid: [{result}]!");

            // An invalid local application flags a package. For example, Validate returning false
            // sets the flag to true, so a pending package gets installed.
            _updateStatus.IsUpdatePackageAvailable |= !result;
        }

        /// <summary>
        /// Update updater application with parameterized worker or default worker.
        /// </summary>
        private void UpdateSelf()
        {
            // The injected downloadWorker is used here too.
            var worker = _downloadWorker ?? new UpdaterInstallerWorker(_log, _client);

            if (!worker.CheckIfUpdateIsAvailable())
            {
                return;
            }

            var result = worker.DownloadAndPrepareFiles();

            _log.DebugCallerData(ClassId, $"Updater file successfully downloaded: [{result}]!");

            // Runs whatever the download result, because RunUpdaterInstaller checks for pending
            // files itself.
            RunUpdaterInstaller();
        }

        /// <summary>
        /// Runs main application installer for update main installer.
        /// </summary>
        private bool UpdateMainInstaller()
        {
            var worker = new MainApplicationInstallerWorker(_log, _client);

            try
            {
                var isAvailable = _updateStatus.IsUpdateInstallerAvailable;
                var isPending = worker.CheckIfUpdateIsDownloadedAndPending();

                // Both conditions are needed: the flag from this instance's check, and the worker
                // confirming downloaded files are pending.
                if (!isAvailable || !isPending)
                {
                    _log.DebugCallerData(ClassId, $"Main application update skipped. UpdateAvailable=[{isAvailable}]. UpdatePending=[{isPending}].");
                    return false;
                }

                var result = worker.Update();

                _log.InfoCallerData(ClassId, $"Main application updated successfully: [{result}]!");

                return result;
            }
            catch (Exception e)
            {
                _log.ErrorCallerData(ClassId, $"Error occurred during update main application! Error=[{e.Message}]!");

                return false;
            }
        }

        /// <summary>
        /// Runs update worker for update main application.
        /// </summary>
        private bool UpdateMainApplication()
        {
            var worker = new MainApplicationUpdateWorker(_log, _client);

            try
            {
                var isAvailable = _updateStatus.IsUpdatePackageAvailable;
                var isPending = worker.CheckIfUpdateIsDownloadedAndPending();

                if (!isAvailable || !isPending)
                {
                    _log.DebugCallerData(ClassId, $"Main application update skipped. UpdateAvailable=[{isAvailable}]. UpdatePending=[{isPending}].");
                    return false;
                }

                var result = worker.Update();

                _log.InfoCallerData(ClassId, $"Main application updated successfully: [{result}]!");

                return result;
            }
            catch (Exception e)
            {
                _log.ErrorCallerData(ClassId, $"Error occurred during update main application! Error=[{e.Message}]!");

                return false;
            }
        }

        /// <summary>
        /// Runs update worker for update launcher application.
        /// </summary>
        private bool UpdateLauncherApplication()
        {
            // Built without the client, since it only installs files already present locally.
            var worker = new LauncherUpdateWorker(_log);

            // Gated by the same package flag as the main application install.
            var isAvailable = _updateStatus.IsUpdatePackageAvailable;
            var isPending = worker.CheckIfUpdateIsDownloadedAndPending();

            if (!isAvailable || !isPending)
            {
                _log.DebugCallerData(ClassId, $"Launcher application update skipped. UpdateAvailable=[{isAvailable}]. UpdatePending=[{isPending}].");
                return false;
            }

            var result = worker.Update();

            _log.InfoCallerData(ClassId, $"Launcher application updated successfully: [{result}]!");

            return result;
        }

        /// <summary>
        /// Runs updater application update.
        /// </summary>
        private void RunUpdaterInstaller()
        {
            // Falls back to a fresh worker when none was injected.
            var worker = _updateWorker ?? new UpdaterInstallerWorker(_log, _client);

            if (!worker.CheckIfUpdateIsDownloadedAndPending())
            {
                return;
            }

            var result = worker.Update();

            _log.InfoCallerData(ClassId, $"Updater application updated successfully: [{result}]!");
        }

        #endregion
    }
}
